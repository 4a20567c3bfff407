/*
 * Posts one session JSON string to the sessions API and hands a SessionUploadResponse to the
 * handler given for that upload. A reply counts as success only if it arrives without error or
 * cancellation, is non-empty, and has a JSON success field that reads true. The raw reply text
 * goes with the response, or null when there was no usable reply. Each executor reuses one
 * WebClient across its calls.
 */
namespace Torlara.Remote.SessionUpload
{
    using Torlara.Utils;
    using System.Net;

    internal class SessionUploadExecutor {
        internal class Subscriptions
        {
            internal delegate void OnDoneHandler(SessionUploadResponse response);
        }
        private WebClient webClient;

        /// <summary>
        /// Replaced on each UploadSession call, so a completion always goes to the latest handler.
        /// </summary>
        private Subscriptions.OnDoneHandler onDoneHandler;

        internal SessionUploadExecutor()
        {
            webClient = new WebClient();
        }
        /// <summary>
        /// Reads nothing from otherExecutor and creates its own client.
        /// </summary>
        internal SessionUploadExecutor(SessionUploadExecutor otherExecutor)
        {
            webClient = new WebClient();
        }

        internal void UploadSession(string sessionJSON, Subscriptions.OnDoneHandler onDoneHandler)
        {
            this.onDoneHandler = onDoneHandler;
            // Removing the handler before adding it keeps exactly one registration when the same
            // executor uploads repeatedly, so each completion is handled once.
            webClient.UploadStringCompleted -= HandleOnUploadStringCompleted;
            webClient.UploadStringCompleted += HandleOnUploadStringCompleted;
            webClient.Headers["Content-Type"] = "application/json";
            webClient.UploadStringAsync(new System.Uri(Torlara.Remote.TorlaraRemoteGlossary.oracleApi), sessionJSON);
        }

        private void HandleOnUploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // e.Result is read only after the error and cancellation checks, because reading it on
            // error throws.
            if (e.Error == null && !e.Cancelled && !string.IsNullOrEmpty(e.Result))
            {
                JSONObject response = new JSONObject(e.Result);
                if (response["success"].ToString() == "true")
                    OnSuccessfulUpload(e.Result);
                else
                    OnUnseccessfulUpload(e.Result);
            }
            else
                OnUnseccessfulUpload(null);
        }

        private void OnSuccessfulUpload(string response = null) { onDoneHandler(SessionUploadResponse.Success(response)); }

        private void OnUnseccessfulUpload(string response = null) { onDoneHandler(SessionUploadResponse.Failure(response)); }
    }
}
