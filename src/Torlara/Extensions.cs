/*
 * Small extension helpers: Terminate cancels and disposes a WebClient, or stops and disposes a
 * Timer, and returns the same object for chaining, along with null and empty checks.
 */
using System.Net;
using System.Timers;
using UnityEngine;

namespace Torlara
{
    public static class Extensions
    {
        public static WebClient Terminate(this WebClient wc)
        {
            wc.CancelAsync();
            wc.Dispose();
            return wc;
        }

        public static Timer Terminate(this Timer t)
        {
            t.Stop();
            t.Dispose();
            return t;
        }

        public static bool IsNullOrEmpty(this string s)
        {
            return string.IsNullOrEmpty(s);
        }

        public static bool IsNull(this object obj)
        {
            // The parameter is typed object, so this uses reference equality, not Unity's
            // overloaded null check for destroyed objects.
            return obj == null;
        }

        public static bool IsNotNull(this object obj)
        {
            return !IsNull(obj);
        }
    }
}
