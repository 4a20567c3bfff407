/*
 * Polls a fixed web address every two seconds on a hidden, persistent Unity object and keeps
 * whether the last request succeeded in a static flag that IsOnline exposes. Create spawns the
 * object, Awake starts the repeating poll, and isRunning makes a tick do nothing while an earlier
 * request has not yet reported back.
 */
using UnityEngine;

namespace Torlara
{
    internal class ConnectivityChecker : MonoBehaviour
    {
        private bool isRunning;
        private static bool isOnline;

        private string connectionTestUrl = "http://ip-api.com/json";

        private static ConnectivityChecker instance;

        /// <summary>
        /// Passed to WebCall, which hands it to a System.Timers.Timer, so the unit is milliseconds:
        /// 3000 means three seconds.
        /// </summary>
        private float timeout = 3000;

        private static object SUBSCRIBER_LIST_LOCK = new object();


        public static void Create()
        {
            // IsNull compares as plain object, so this checks only whether the static reference
            // was ever set.
            if (instance.IsNull())
            {
                GameObject checkerObject = new GameObject("TORLARA_CONNECTIVITY_CHECKER");
                instance = checkerObject.AddComponent<ConnectivityChecker>();
            }
        }

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
            InvokeRepeating("Updater", 0.1f, 2f);
        }

        private void Updater()
        {
            // The flag is cleared only inside the response callback, so requests never overlap.
            if (isRunning) return;
            TestConnectivity(timeout);
        }

        private void TestConnectivity(float _timeout)
        {
            isRunning = true;
            new
                WebCall.Builder(connectionTestUrl)
                .Build()
                .AwaitResponse(
                    (success, response) =>
                    {
                        isRunning = false;
                        // success is false on timeout, on a transport error and when the reply
                        // cannot be decoded, so each of these marks the device offline.
                        isOnline = success;
                    },
                    _timeout);
        }

        public static bool IsOnline
        {
            get { return isOnline; }
        }
    }
}
