/*
 * Persistent helper that holds off SDK start until the device is online. Create stores the game ID
 * and platform. Start spawns ConnectivityChecker and polls once a second, calling SDK.Init the
 * first time the checker reports online. QuitGame lets the SDK shut down and forces a Unity quit
 * three seconds later, or quits at once if Init never ran.
 */
using System.Collections;
using UnityEngine;

namespace Torlara
{
    public class TorlaraHelper : MonoBehaviour
    {
        /// <summary>
        /// This flag is static, so it is shared by every helper instance.
        /// </summary>
        private static bool isInit;

        private string gameID;
        private SDK.RuntimeEnvironment environment;

        private static TorlaraHelper instance;
        public static TorlaraHelper Instance
        {
            get
            {
                // Reuses a helper already in the scene, otherwise creates one; the scene is
                // searched on every access.
                if(FindObjectOfType<TorlaraHelper>().IsNotNull()) instance = FindObjectOfType<TorlaraHelper>().GetComponent<TorlaraHelper>();
                else
                {
                    GameObject helperObject = new GameObject("TORLARA_HELPER");

                    instance = helperObject.AddComponent<TorlaraHelper>();                    
                }
                return instance;
            }
        }

        public void Create(string gameID,int platform)
        {
            this.gameID = gameID;
            // The int maps onto SDK.RuntimeEnvironment in declaration order: 0 Undetermined, 1
            // Android, 2 IOS, 3 WinEditor, 4 OSXEditor.
            environment = (SDK.RuntimeEnvironment)platform;
        }

        private void Start()
        {
            DontDestroyOnLoad(gameObject);
            ConnectivityChecker.Create();
            InvokeRepeating("Updater", 0.1f, 1f);
        }

        private void Updater()
        {
            if (ConnectivityChecker.IsOnline)
            {
                if (isInit == true) return;
                else
                {
                    isInit = true;
                    SDK.Init(gameID, environment);
                }
            }
        }

        private IEnumerator DelayedQuit()
        {
            // Quits after three seconds whether or not the SDK shutdown has finished.
            yield return new WaitForSeconds(3f);
            Application.Quit();
        }

        public void QuitGame()
        {
            if (isInit == true)
            {
                SDK.QuitGame();
                StartCoroutine(DelayedQuit());                
            }
            else
            {
                Application.Quit();
            }
        }
    }
}
