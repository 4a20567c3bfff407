/*
 * Keeps a millisecond offset between the device clock and a server timestamp, so SDK code can read
 * a corrected UTC time. A server sync computes the offset, saves it to LocalPaths.berkleyPath and
 * marks the clock adjusted. Until that happens, GetUTCNow tries on each call to load the saved
 * offset and otherwise falls back to the uncorrected device clock.
 */
using Torlara.DataAccess;
using System;
using System.IO;
using UnityEngine;

namespace Torlara.Utils
{
    internal class BerkleyTime
    {
        private static long adjustment;
        private static bool isAdjusted;

        internal static void SyncWithCorrectTimestamp(string correctTimeStamp)
        {

            // long.Parse throws if the server value is not a plain integer.
            SyncWithCorrectTimeStampAsLong(long.Parse(correctTimeStamp));
        }

        internal static void SyncWithCorrectTimestamp(long correctTimeStamp)
        {

            SyncWithCorrectTimeStampAsLong(correctTimeStamp);
        }

        internal static void SyncWithCorrectTimestamp()
        {
            SyncWithStoredAdjustment();
        }

        private static void SyncWithCorrectTimeStampAsLong(long correctTimeStamp)
        {
            // Example: server 1,700,000,005,000 ms against device 1,700,000,000,000 ms gives an
            // offset of 5000 ms.
            adjustment = correctTimeStamp - TimeManip.ToUnixTime(DateTime.UtcNow);

            System.IO.File.WriteAllText(LocalPaths.berkleyPath, adjustment.ToString());

            // Integer division truncates, so an offset of 5999 ms is logged as 5 seconds.
            Console.Log("Adjusted the local clock by " + adjustment / 1000 + " seconds using the server timestamp.");

            isAdjusted = true;
        }

        private static void SyncWithStoredAdjustment()
        {
            // With no file, neither the offset nor the flag changes, so the next GetUTCNow tries
            // again.
            if (System.IO.File.Exists(LocalPaths.berkleyPath))
            {
                try
                {
                    adjustment = long.Parse(File.ReadAllText(LocalPaths.berkleyPath));

                    Console.Log("Adjusted the berkley clock by a stored value of " + adjustment);

                    isAdjusted = true;
                }
                catch
                {
                    // A failed read or parse resets the offset to zero and leaves isAdjusted
                    // false, so loading is retried on the next call.
                    adjustment = 0;
                    Console.Log("Could not adjust with stored berkley adjustment. The adjustment file does not exist or has been tampered with.");
                }
            }
        }

        internal static DateTime GetUTCNow()
        {
            if (!isAdjusted) SyncWithCorrectTimestamp();

            return TimeManip.ToHumanTime(TimeManip.ToUnixTime(DateTime.UtcNow) + adjustment);
        }

        internal static long GetUTCNowInMilliseconds()
        {
            return TimeManip.ToUnixTime(GetUTCNow());
        }

    }

}
