/*
 * Uploads an array of session JSON strings one at a time through a single executor, starting each
 * upload only after the previous one has finished. Failed JSONs are collected, and the handler is
 * called once at the end: with Failure carrying the failed JSONs joined by newlines if any failed,
 * otherwise with Success. currentIndex, anyFailed and failedJSONs are set only in the constructor
 * and carry over between calls.
 */
namespace Torlara.Remote.SessionUpload
{
    class SessionUploadResource {
        internal class Subscriptions
        {
            internal delegate void OnDoneHandler(SessionUploadResponse response);
        }

        private SessionUploadExecutor executor;

        string[] jsons;

        int currentIndex;
        bool anyFailed;
        System.Collections.Generic.List<string> failedJSONs = new System.Collections.Generic.List<string>();
        Subscriptions.OnDoneHandler onDoneHandler;

        internal SessionUploadResource()
        {
            executor = new SessionUploadExecutor();
            jsons = null;
            currentIndex = 0;
            anyFailed = false;
        }

        public void UploadSessionJSON(string json, Subscriptions.OnDoneHandler handler)
        {
            // Treats a single JSON as an array of one.
            UploadSessionJSONs(new string[] { json }, handler);
        }

        public void UploadSessionJSONs(string[] offlineSessionJSONs, Subscriptions.OnDoneHandler handler)
        {
            onDoneHandler = handler;
            jsons = offlineSessionJSONs;
            // Uploads start at currentIndex; an empty array makes this index throw.
            UploadSession(jsons[currentIndex]);
        }

        private void UploadSession(string json)
        {
            executor.UploadSession(json, new SessionUploadExecutor.Subscriptions.OnDoneHandler(this.HandleOnUploadSession));
        }


        private void HandleOnUploadSession(SessionUploadResponse response)
        {

            if (response.GetScenario() != SessionUploadResponse.Scenario.Success)
            {
                Console.Log("Upload for index " + currentIndex + " failed : " + response.GetContent());
                anyFailed = true;
                failedJSONs.Add(jsons[currentIndex]);

            }
            else
            {
                Console.Log("Successfuly uploaded for index : " + currentIndex);
            }
            // Example: with three JSONs where index 1 fails, after index 2 completes the handler
            // gets Failure whose content is only jsons[1].
            currentIndex += 1;
            if (currentIndex < jsons.Length)
            {
                UploadSession(jsons[currentIndex]);

            }
            else
            {
                if (anyFailed)
                    onDoneHandler(SessionUploadResponse.Failure(string.Join("\n", failedJSONs)));
                else
                    onDoneHandler(SessionUploadResponse.Success("All sessions uploaded successfully"));
            }


        }
    }

}
