using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Torlara.DataAccess
{
    internal class Device {

        private static AndroidJavaClass up;
        private static AndroidJavaObject ca;
        private static AndroidJavaObject packageManager;
        private static AndroidJavaObject appList;
        private static AndroidJavaObject appInfo;

        private static bool isInit = false;
        /// <summary>
        /// isInit is set before any Java call, so the body runs at most once per process. The
        /// package list captured here is the one reused afterwards.
        /// </summary>
        private static void Init() {
            if(isInit) return;
            isInit = true;

            if (Application.platform == RuntimePlatform.Android) {
                up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                ca = up.GetStatic<AndroidJavaObject>("currentActivity");
                packageManager = ca.Call<AndroidJavaObject>("getPackageManager");
                // Flag 0 asks for no extra package details; only packageName is read below.
                appList = packageManager.Call<AndroidJavaObject>("getInstalledPackages", 0);
            }
        }

        public static string[] GetAllAsArray(bool doRefresh = false) {
            // Only Android queries the device. Other platforms get fixed placeholder package
            // names.
            if (Application.platform == RuntimePlatform.Android) {
				List<string> output = new List<string>();
                if (!isInit || doRefresh){ Init(); }
                // Reads each PackageInfo through JNI by index. The count comes from the list
                // cached in Init.
                int num = appList.Call<int>("size");
                for(int i = 0; i < num; i++){
                    appInfo = appList.Call<AndroidJavaObject>("get", i);

					string packageName = appInfo.Get<string>("packageName");
					output.Add(packageName);
                }
				
				return output.ToArray();

            } else if(Application.platform == RuntimePlatform.IPhonePlayer){
				return new string[] { 
					"com.dev1.game1.dummyIOS", 
					"com.dev2.game2.dummyIOS", 
					"com.dev3.game3.dummyIOS" };
			} else {
				return new string[] { 
					"com.dev1.game1.dummy", 
					"com.dev2.game2.dummy", 
					"com.dev3.game3.dummy" };
			}
				
        }

        /// <summary>
        /// Joins package names with commas and drops the trailing comma, e.g. ["a","b"] gives
        /// "a,b".
        /// </summary>
        public static string GetAllAsString(bool doRefresh = false) {
			string[] apps = GetAllAsArray(doRefresh);
			StringBuilder sb = new StringBuilder();
			
			for(int i = 0; i < apps.Length; i++) {
				sb.Append(apps[i]);
				sb.Append(",");
			}

			sb.Remove(sb.Length - 1, 1);
			return sb.ToString();
        }

        /// <summary>
        /// Only Android yields a real identifier. Every other platform returns a fixed string per
        /// platform.
        /// </summary>
        public static string GetDeviceIdentifier() {
            string identifier;
			if(Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WebGLPlayer) {
				identifier = "dummyIdentifier";
			} else if (Application.platform == RuntimePlatform.Android) {
                identifier = Device.GetGoogleAdvertisingID();
            } else if (Application.platform == RuntimePlatform.IPhonePlayer) {
                identifier = "DUMMY";
            } else {
                identifier = "unknownIdentifier";
            }
            return identifier;
        }

        private static string GetGoogleAdvertisingID() {
            string result;
            // Any exception from the Java side, such as a missing Play services class, falls
            // through to the catch.
            try {
                AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
                AndroidJavaClass client = new AndroidJavaClass("com.google.android.gms.ads.identifier.AdvertisingIdClient");
                AndroidJavaObject adInfo = client.CallStatic<AndroidJavaObject>("getAdvertisingIdInfo", new object[] { currentActivity });
                result = adInfo.Call<string>("getId", new object[0]).ToString();
            } catch {
                // "**" marks a failed lookup, and callers receive it as if it were an ID.
                result = "**";
            }
            return result;
        }
    }
}
