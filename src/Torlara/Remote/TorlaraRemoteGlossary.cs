/*
 * Static endpoint URLs for the remote API: session upload, click reporting, and a route named
 * hermesApi.
 */
namespace Torlara.Remote {
    using UnityEngine;
    internal class TorlaraRemoteGlossary {
        internal static string oracleApi = "http://ads-server.example:9500/api/v4/sessions";
        internal static string hermesApi = "http://ads-server.example:9500/api/v4/hermes";
        internal static string clickReportRoute = "http://ads-server.example:9500/api/v4/click/report";
    }
}
