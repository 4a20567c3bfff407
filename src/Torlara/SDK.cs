/*
 * Static entry point that game code calls to start, query and shut down the SDK. Init stores the
 * game ID, asks RuntimeClientFactory for a platform-specific RuntimeClient and starts it; most
 * later calls forward to that client. One SDKState value tracks the lifecycle, and SetSDKState
 * logs each change and raises the nested Events.OnSDKStateChanged. QuitGame chooses its shutdown
 * path from that state. Session length is measured from the last terminate or standby attempt.
 */
using Torlara.Domain.Environment;
using Torlara.Runtime;
using Torlara.Runtime.Caching;
using System;
using UnityEngine;

namespace Torlara
{
    public class SDK
    {
        /// <summary>
        /// Inside SDK, this nested class hides Torlara.Events, so Events.SDKStageChanged in
        /// SetSDKState refers to it.
        /// </summary>
        internal class Events
        {
            internal delegate void SDKStateChangedHandler(SDKState newState);
            internal delegate void QuitGameHandler();

            internal static event SDKStateChangedHandler OnSDKStateChanged;
            internal static void SDKStageChanged(SDKState newState)
            {
                if (OnSDKStateChanged != null) OnSDKStateChanged.Invoke(newState);
            }


            internal static event QuitGameHandler OnTerminate;
            internal static void QuitGame()
            {
                if (OnTerminate != null) OnTerminate.Invoke();
            }


            internal delegate void CampaignFullyConsumedHandler();
            internal static event CampaignFullyConsumedHandler OnCampaignFullyConsumed;
            internal static void CampaignFullyConsumed()
            {
                if (OnCampaignFullyConsumed != null) OnCampaignFullyConsumed.Invoke();
            }
        }

        internal enum SDKState
        {
            Uninitialized,
            Initializing,
            Initialized,
            Closing,
            Standby,
            Terminated
        }

        internal enum RuntimeEnvironment
        {
            Undetermined,
            Android,
            IOS,
            WinEditor,
            OSXEditor
        }

        internal enum NetworkState
        {
            Undetermined,
            Offline,
            LowBandwidth,
            HighBandwidth
        }

        #region Properties
        private static string sdkVersion = "4.6.2";
        public static string SDKVersion { get { return sdkVersion; } }


        private static Torlara.Domain.Environment.RuntimeClient runtimeClient;


        private static string contactEmail = "info@sdk-vendor.example";
        public static string ContactEmail { get { return contactEmail; } }


        private static string gameID;
        private static string githubURL = "http://www.github.com/sdk-vendor";

        public static string GithubURL
        {
            get
            {
                return githubURL;
            }
        }

        internal static string GetGameID()
        {
            return gameID;
        }

        /// <summary>
        /// Holds Time.time from the last terminate or standby attempt. It is zero until then, so
        /// session length counts from game start.
        /// </summary>
        private static float sessionDurationAdjuster = 0;
        #endregion


        #region Publics

        public static void InitForAndroid(string gameID)
        {
            Init(gameID, RuntimeEnvironment.Android);
        }

        public static void InitForWinEditor(string gameID)
        {

            Init(gameID, RuntimeEnvironment.WinEditor);
        }

        public static void InitForIOS(string gameID)
        {

            Init(gameID, RuntimeEnvironment.IOS);
        }

        public static void InitForOSXEditor(string gameID)
        {

            Init(gameID, RuntimeEnvironment.OSXEditor);
        }

        [Obsolete]
        public static bool HasCampaign()
        {
            // Returns false before Init, because no client exists yet.
            return runtimeClient != null && runtimeClient.HasCampaign;
        }

        public static bool IsCampaignReady()
        {
            return runtimeClient != null && runtimeClient.HasCampaign;
        }

        public static void AdClicked()
        {
            if (runtimeClient != null) runtimeClient.OnAdClicked();
        }
        

        public static Texture2D GetClickableAdTexture()
        {
            if (runtimeClient != null) return runtimeClient.AdIcon;
            return null;
        }

        public static float GetClickableAdRating()
        {
            if (runtimeClient != null) return runtimeClient.Rating;
            // -1 is returned when no client exists, so callers can tell that case apart from a
            // real rating.
            return -1;
        }

        public static string GetClickableAdCategory()
        {
            if (runtimeClient != null) return runtimeClient.Category;
            return null;
        }

        public static string GetClickableAdDescription()
        {
            if (runtimeClient != null) return runtimeClient.Description;
            return null;
        }

        public static string GetClickableAdTitle()
        {
            if (runtimeClient != null) return runtimeClient.Title;
            return null;
        }

        #endregion

        #region Internals

        private static SDKState sdkState = SDKState.Uninitialized;

        internal static SDKState GetSDKState()
        {
            return sdkState;
        }

        internal static bool IsSDKState(SDKState compareState)
        {
            return sdkState == compareState;
        }

        internal static void SetSDKState(SDKState nextState)
        {
            sdkState = nextState;
            Console.Log("SDK state changed to " + sdkState);
            Events.SDKStageChanged(sdkState);
        }
        #endregion

        internal static void Init(string gameID, RuntimeEnvironment runtimeEnvironment)
        {
            // Only the first Init goes ahead; later calls, in any state, just log and return.
            if (!IsSDKState(SDKState.Uninitialized))
            {
                Console.Log("Torlara already initialized");
                return;
            }

            // This always holds here, because the guard above has already returned in every other
            // state.
            if (IsSDKState(SDKState.Uninitialized))
            {
                Console.Log("Torlara Inititializing with " +
                 "ID " + gameID + ". " +
                         "The SDK version is " + sdkVersion + ". " +
                         "The runtime environment is " + runtimeEnvironment.ToString());
            }

            // The state leaves Uninitialized before the client is created, so a second Init during
            // startup is rejected.
            SetSDKState(SDKState.Initializing);
            
            SDK.gameID = gameID;

            // AcceptClient can later replace this client.
            runtimeClient = RuntimeClientFactory.Create(runtimeEnvironment);

            runtimeClient.Init(gameID);

        }
        

        internal static void AcceptClient(RuntimeClient client)
        {
            runtimeClient = client;
        }

        internal static Cachable GetCachableForID(int id)
        {
            if (runtimeClient == null) return null;
            return runtimeClient.GetCachedAdForID(id);
        }

        internal static void RequestCachingForID(int id)
        {
            if (runtimeClient != null) runtimeClient.RequestCachingForID(id);
        }

        /// <summary>
        /// Runs in every state except Terminated and reuses the game ID stored by Init.
        /// </summary>
        internal static void ReInit()
        {
            if (!IsSDKState(SDKState.Terminated))
            {
                SetSDKState(SDKState.Initializing);
                runtimeClient.ReInit(gameID);
            }
        }

        /// <summary>
        /// Unlike ReInit, this has no state check and always moves the state back to Initializing.
        /// </summary>
        internal static void Refresh()
        {
            SetSDKState(SDKState.Initializing);
            runtimeClient.Refresh();
        }


        /// <summary>
        /// Uninitialized, Standby and Terminated quit Unity at once. Initializing lets the client
        /// force-quit. Initialized runs LifecycleHelper.Quit and then starts termination. Closing
        /// ignores the call because a shutdown is already under way.
        /// </summary>
        public static void QuitGame()
        {
            switch (GetSDKState())
            {
                case SDKState.Uninitialized:
                    DirectQuit();
                    break;

                case SDKState.Initializing:
                    ForceQuit();
                    break;

                case SDKState.Initialized:
                    LifecycleHelper.Quit();
                    AttemptTerminate();
                    break;

                case SDKState.Closing:
                    break;

                case SDKState.Standby:
                    DirectQuit();
                    break;

                case SDKState.Terminated:
                    DirectQuit();
                    break;
            }
        }

        internal static float GetSessionLength()
        {

            // Example: if termination was attempted at Time.time 120 and it is now 150, this
            // returns 30 seconds.
            return Time.time - sessionDurationAdjuster;
        }

        internal static void AttemptTerminate()
        {
            // The time is recorded before the state changes, so GetSessionLength restarts from
            // this moment.
            sessionDurationAdjuster = Time.time;
            SetSDKState(SDKState.Closing);
            runtimeClient.Terminate();
        }

        internal static void AttemptStandBy()
        {
            // Standby is only entered from Initialized; any other state ignores the call.
            if (!IsSDKState(SDKState.Initialized)) return;

            sessionDurationAdjuster = Time.time;
            SetSDKState(SDKState.Closing);
            runtimeClient.StandBy();
        }

        internal static void ConsumeCampaignBuffer(float duration)
        {
            runtimeClient.ConsumeCampaignBuffer(duration);
        }

        internal static void OnCampaignFullyConsumed()
        {
            // Using up the whole campaign triggers Refresh, which puts the state back to
            // Initializing.
            Refresh();
        }

        

        internal static void ForceQuit()
        {
            runtimeClient.ForceQuit();
        }

        internal static void DirectQuit()
        {
            Console.Log("DIRECT UNITY QUIT");
            // Application.Quit has no effect in the Unity editor.
            UnityEngine.Application.Quit();
        }

    }
}
