/*
 * Posts form values to the ad server and turns the reply into an AdServerResponse for a single
 * callback. UploadValues stores the callback and starts the asynchronous post. The completion
 * handler maps network errors or cancellation to Fail, and otherwise reads the reply's success
 * field.
 */
using System;
using System.Net;
using Torlara.Utils;
using System.Collections.Specialized;
using System.Text;


namespace Torlara.Remote.AdServer
{
	internal class AdServerRequestExecutor
    {

        private WebClient webClient;

        /// <summary>
        /// Callback for the current request; a second UploadValues on the same instance replaces
        /// it.
        /// </summary>
        private OnRecevedResponseHandler response;


        public AdServerRequestExecutor()
        {
            webClient = new WebClient();
        }


        public void UploadValues(NameValueCollection values, String path, OnRecevedResponseHandler response)
        {
            this.response = response;

            webClient.UploadValuesCompleted += HandleOnUploadValuesCompleted;
            webClient.UploadValuesAsync(new Uri(path), values);
        }

        private void HandleOnUploadValuesCompleted(object sender, UploadValuesCompletedEventArgs e)
        {
            if (e.Error != null || e.Cancelled)
            {
                response(new AdServerResponse(AdServerResponseValues.Fail()));
                return;
            }

            String resultString = Encoding.UTF8.GetString(e.Result);
            JSONObject resultJSON = new JSONObject(resultString);

            // Only "true" and "false" are handled. A true value passes the whole body on and false
            // gives Fail; with any other value the callback is never called.
            if (resultJSON["success"].ToString() == "true")
            {
                response(new AdServerResponse(AdServerResponseValues.Success(resultString)));
            }
            else if (resultJSON["success"].ToString() == "false")
            {
                response(new AdServerResponse(AdServerResponseValues.Fail()));
            }
        }


        internal delegate void OnRecevedResponseHandler(AdServerResponse adServerResponse);

    }
}
