/*
 * Holds the outcome of an ad server request: its case and, for Success and NoInventory, the reply
 * body. The private constructor means instances come only from the four factory methods, and
 * nothing changes them afterwards.
 */
using System;

namespace Torlara.Remote.AdServer
{

    internal class AdServerResponseValues
    {
        private HermesResponseCase responseCase;
        private String responseAsJson;


        private AdServerResponseValues() { }

        internal static AdServerResponseValues Success(String jsonResponse)
        {
            return CreateResponseValues(HermesResponseCase.Success, jsonResponse);
        }

        /// <summary>
        /// Fail and Timeout carry no body, so JSONResponse is null for them.
        /// </summary>
        internal static AdServerResponseValues Fail()
        {
            return CreateResponseValues(HermesResponseCase.Fail, null);
        }

        internal static AdServerResponseValues Timeout()
        {
            return CreateResponseValues(HermesResponseCase.Timeout, null);
        }

        internal static AdServerResponseValues NoInventory(String jsonResponse)
        {
            return CreateResponseValues(HermesResponseCase.NoInventory, jsonResponse);
        }

        private static AdServerResponseValues CreateResponseValues(HermesResponseCase responseCase, String jsonResponse)
        {
            return new AdServerResponseValues()
            {
                responseCase = responseCase,
                responseAsJson = jsonResponse
            };
        }


        /// <summary>
        /// On the Success path, Campaign.CreateFromJSONResponse parses this text.
        /// </summary>
        internal String JSONResponse { get {
                return responseAsJson;
            } }

        internal HermesResponseCase ResponseCase { get {
                return responseCase;
            } }
    }
}
