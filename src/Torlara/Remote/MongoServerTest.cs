/*
 * Checks whether the server can be reached by posting a small form-encoded message to the click
 * report route. Events.TestDone fires with true only when the reply is a non-empty JSON body whose
 * success field reads true. Network errors, cancellation, an empty body or any other success value
 * fire it with false. The result goes out through the static OnTestDone event and carries this
 * instance, so subscribers can tell which check finished.
 */
namespace Torlara.Remote {
    using Torlara.Utils;
    using System.Collections.Specialized;
    using System.Net;
    using System.Text;

    internal class MongoServerTest {
        internal void CheckIfOnline()
        {
            WebClient webClient = new WebClient();
            webClient.UploadValuesCompleted += WebClient_UploadValuesCompleted;
            NameValueCollection valuesToUpload = new NameValueCollection();
            valuesToUpload.Add("message", "hi");
            webClient.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
            webClient.UploadValuesAsync(new System.Uri(Torlara.Remote.TorlaraRemoteGlossary.clickReportRoute), valuesToUpload);
        }

        private void WebClient_UploadValuesCompleted(object sender, UploadValuesCompletedEventArgs e)
        {
            // Checked first because reading e.Result after an error or cancellation throws.
            if (e.Error != null || e.Cancelled)
            {
                Events.TestDone(false, this);
                return;
            }

            Console.Log(Encoding.UTF8.GetString(e.Result));
            if (!string.IsNullOrEmpty(Encoding.UTF8.GetString(e.Result)))
            {
                JSONObject result = new JSONObject(Encoding.UTF8.GetString(e.Result));
                // Compares the field's string form with "true"; any other text, including a quoted
                // "true", counts as failure.
                if (result["success"].ToString() == "true")
                {
                    Events.TestDone(true, this);
                }
                else
                    Events.TestDone(false, this);

            }
            else
                Events.TestDone(false, this);
        }


        internal class Events
        {
            internal delegate void TestDoneHandler(bool result, MongoServerTest mongoServerTest);
            
            internal static event TestDoneHandler OnTestDone;
            internal static void TestDone(bool result, MongoServerTest mongoServerTest)
            {
                // The null check makes raising the event with no subscribers do nothing.
                if (OnTestDone != null)
                    OnTestDone(result, mongoServerTest);
            }
        }
    }
}
