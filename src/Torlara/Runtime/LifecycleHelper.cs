using UnityEngine;

namespace Torlara.Runtime
{
    /// <summary>
    /// A single hidden object that turns Unity application messages into SDK lifecycle events.
    /// </summary>
    internal class LifecycleHelper : MonoBehaviour
    {
        private static LifecycleHelper instance;

        internal static void Create()
        {
            // Repeated calls keep the first helper.
            if (instance != null) return;

            GameObject helperObject = new GameObject("TORLARA_LIFECYCLE_HELPER");
            // Kept across scene loads so pause and level messages keep arriving.
            DontDestroyOnLoad(helperObject);
            instance = helperObject.AddComponent<LifecycleHelper>();
        }

        // Unity's messages: the application is paused or resumed, and a level was loaded.
        private void OnApplicationPause(bool paused)
        {
            // On pause, listeners are told before the SDK stands by; on resume, the SDK
            // re-initializes before listeners are told.
            if (paused)
            {
                Events.LifecyclePaused();
                SDK.AttemptStandBy();
            }
            else
            {
                SDK.ReInit();
                Events.LifecycleResumed();
            }
        }

        private void OnLevelWasLoaded(int level)
        {
            Torlara.Events.SceneLoaded();
        }

        /// <summary>
        /// Only raises the quit event; it does not quit the application.
        /// </summary>
        internal static void Quit()
        {
            Events.LifecycleQuit();
        }

        #region Events
        internal class Events
        {
            internal delegate void LifecyclePausedHandler();
            internal static event LifecyclePausedHandler OnLifecyclePaused;
            internal static void LifecyclePaused()
            {
                if (OnLifecyclePaused != null) OnLifecyclePaused.Invoke();
            }

            internal delegate void LifecycleResumedHandler();
            internal static event LifecycleResumedHandler OnLifecycleResumed;
            internal static void LifecycleResumed()
            {
                if (OnLifecycleResumed != null) OnLifecycleResumed.Invoke();
            }

            internal delegate void LifecycleQuitHandler();
            internal static event LifecycleQuitHandler OnLifecycleQuit;
            internal static void LifecycleQuit()
            {
                if (OnLifecycleQuit != null) OnLifecycleQuit.Invoke();
            }
        }
        #endregion
    }
}
