/*
 * Holds the settings for one speed test run: the URL to download, how many failed downloads are
 * tolerated, how many successful measurements are averaged, and how many seconds without progress
 * end a single download. Fields are written only by the constructor, and Default() fills them from
 * the static defaults.
 */
using UnityEngine;

namespace Torlara.NetSpeedTestTools
{
    internal class NetSpeedTestOptions
    {
        static string defaultDownloadLink = "http://www.ip-api.com/json/";
        static int defaultMaxFailCount = 3;
        static int defaultResultCountRequired = 5;
        /// <summary>
        /// The executor polls once per second, so 5 means five checks in a row with no new bytes.
        /// </summary>
        static float defaultMaxStagnantTime = 5; //in seconds;

        string downloadLink;
        int maxFailCount;
        int requiredResultCount;
        /// <summary>
        /// Exposed as MaxStagnantTime and passed to the executor as its starvation limit.
        /// </summary>
        float maxStarveDuration;

        #region getters&&setters
        internal string DownloadLink
        {
            get
            {
                return downloadLink;
            }
        }

        internal int MaxFailCount
        {
            get
            {
                return maxFailCount;
            }
        }

        internal int RequiredResultCount
        {
            get
            {
                return requiredResultCount;
            }
        }

        internal float MaxStagnantTime
        {
            get
            {
                return maxStarveDuration;
            }
        }
        #endregion


        #region Constructors
        internal NetSpeedTestOptions(string downloadLink, int maxFailCount, int valueSetsRequired, float maxStarveDuration)
        {
            this.downloadLink = downloadLink;
            this.maxFailCount = maxFailCount;
            // The count of successful runs to collect before averaging; it is also the divisor for
            // that average.
            this.requiredResultCount = valueSetsRequired;
            this.maxStarveDuration = maxStarveDuration;
        }

        internal static NetSpeedTestOptions Default()
        {
            return new NetSpeedTestOptions(defaultDownloadLink, defaultMaxFailCount, defaultResultCountRequired, defaultMaxStagnantTime);
        }
        #endregion
    }
}
