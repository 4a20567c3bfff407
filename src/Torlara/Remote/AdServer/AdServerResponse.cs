/*
 * Wraps the values of one ad server reply for the OnRecevedResponseHandler callback.
 */
namespace Torlara.Remote.AdServer
{
	internal class AdServerResponse
    {
        public AdServerResponseValues responseValues;

        internal AdServerResponse(AdServerResponseValues values)
        {
            responseValues = values;
        }

    }
}
