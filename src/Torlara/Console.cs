/*
 * Collects every SDK message in an in-memory buffer and can also echo it to the Unity console. Log
 * and Warning echo only after Enable, while ForceLog, ForceWarning and Error echo every time.
 * GetLogs adds a session-end marker stamped with the BerkleyTime clock and returns the whole
 * buffer. The buffer is never cleared, so each call to GetLogs adds another marker.
 */
using System.Text;
using UnityEngine;

namespace Torlara
{
    public class Console
    {
        

        private static StringBuilder stringBuilder;

        private static bool showConsole = false;

        public static void Enable()
        {
            showConsole = true;

            EnsureBuilder();
        }

        public static void Disable()
        {
            showConsole = false;
        }

        internal static void Log(object message)
        {
            // ToString runs before the echo check, so a null message throws even while output is
            // off.
            AddToBuilder(message.ToString());
            if (!showConsole) return;
            Debug.Log("TORLARA : " + message);
        }

        internal static void ForceLog(string message)
        {
            AddToBuilder(message);
            Debug.Log("TORLARA :  " + message);
        }

        internal static void Warning(string message)
        {
            AddToBuilder(message);
            if (!showConsole) return;
            Debug.LogWarning("TORLARA : " + message);
        }

        internal static void ForceWarning(string message)
        {
            AddToBuilder(message);
            Debug.LogWarning(message);
        }

        internal static void Error(string message)
        {
            AddToBuilder(message);
            Debug.LogError(message);
        }

        private static void AddToBuilder(string s)
        {
            EnsureBuilder();

            stringBuilder.Append(s);
            stringBuilder.Append('\n');
        }

        private static void EnsureBuilder()
        {
            // The buffer is created on first use, whichever method gets there first.
            stringBuilder = stringBuilder ?? new StringBuilder();
        }

        private static void AddEndMarker()
        {
            EnsureBuilder();

            // BerkleyTime.GetUTCNow may read the stored clock offset from disk the first time it
            // runs.
            stringBuilder.Append("***TORLARA_SESSION_ENDED AT " + Utils.BerkleyTime.GetUTCNow().ToString()+"***");
        }

        public static string GetLogs()
        {
            // The marker is appended to the buffer before it is read, so it is part of the
            // returned text.
            AddEndMarker();
            return stringBuilder.ToString();
        }

        [System.Obsolete]
        public static void DoAppendTimeStamp()
        {
        }
        [System.Obsolete]
        public static void DontAppentTimeStamp()
        {
        }
        [System.Obsolete]
        public static void SetProductionMode(bool status)
        {
            // Passing true for production mode turns the console echo off, and false turns it on.
            showConsole = !status;
        }

    }
}
