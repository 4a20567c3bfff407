/*
 * Builds an ad campaign from the ad server's JSON reply and tracks how many of its impressions may
 * still be shown today. CreateFromJSONResponse parses the fields.
 * AdjustFrequencyCapWithTodaysImpressions then reads the campaign's impressions file and lowers
 * the cap by what was already shown that day, and only after that is the ImpressionBuffer sized
 * from the lowered cap. During play, ConsumeBuffer feeds display durations into the buffer, and
 * SaveImpressions turns the buffer into a ShownImpressionsSet and writes it back to the same file.
 * Image caching goes through a Cache that InjectCache must attach before any cache-forwarding
 * member is used.
 */
using Torlara.DataAccess;
using Torlara.Utils;
using System;
using UnityEngine;


namespace Torlara.Domain.Ads
{
    internal class Campaign
    {
        /// <summary>
        /// Stored record of a campaign's impressions for one day: the time of the last save, the
        /// campaign ID and the running count. ToDictionary and FromJSON use the same three keys, so
        /// a file written by SaveImpressions reads back here.
        /// </summary>
        private class ShownImpressionsSet
        {
            /// <summary>
            /// Millisecond time of the save as text, turned back into a date by
            /// TimeManip.ToHumanTime to compare days.
            /// </summary>
            public String sessionEndTimeStamp;
            public String campaignMessage;
            public int impressionsShown;

            public static ShownImpressionsSet FromJSON(String jsonText)
            {
                JSONObject root = new JSONObject(jsonText);
                ShownImpressionsSet retVal = new ShownImpressionsSet();
                // The value's text form keeps its double quotes, so splitting on '"' and taking
                // index 1 yields the inner text, e.g. "abc" in quotes gives abc. A value with no
                // quote makes index 1 out of range and throws.
                retVal.sessionEndTimeStamp = root["dateOfImpressions"].ToString().Split(new char[] { '"' })[1];
                retVal.campaignMessage = root["campaignMessage"].ToString().Split(new char[] { '"' })[1];
                // impressionsShown is written as a number, so its text parses directly without
                // stripping quotes.
                retVal.impressionsShown = int.Parse(root["impressionsShown"].ToString());

                return retVal;
            }

            /// <summary>
            /// Combines the day's earlier count with this session's buffer. oldImpressionSet is
            /// non-null only when the file was from the same day, so the result is a running daily
            /// total: 300 earlier plus a buffer of 2300 duration units (230 impressions) gives 530.
            /// The timestamp is always the current time.
            /// </summary>
            public static ShownImpressionsSet CreateForThisSession(ShownImpressionsSet oldImpressionSet, ImpressionBuffer currentSessionBuffer)
            {
                ShownImpressionsSet retVal = new ShownImpressionsSet();

                if (oldImpressionSet != null)
                {
                    retVal.campaignMessage = oldImpressionSet.campaignMessage;
                    retVal.sessionEndTimeStamp = Utils.BerkleyTime.GetUTCNowInMilliseconds().ToString();
                    retVal.impressionsShown = oldImpressionSet.impressionsShown + currentSessionBuffer.ImpressionsSeenThisSession;
                }
                else
                {
                    retVal.campaignMessage = currentSessionBuffer.campaignMessage;
                    retVal.sessionEndTimeStamp = Utils.BerkleyTime.GetUTCNowInMilliseconds().ToString();
                    retVal.impressionsShown = currentSessionBuffer.ImpressionsSeenThisSession;
                }

                return retVal;
            }

            /// <summary>
            /// Declared as internal rather than as an override, so only calls through a
            /// ShownImpressionsSet-typed reference reach this MiniJSON serialization.
            /// SaveImpressions uses such a reference.
            /// </summary>
            internal string ToString()
            {
                return MiniJSON.Serialize(ToDictionary());
            }

            System.Collections.Generic.Dictionary<string, object> ToDictionary()
            {
                System.Collections.Generic.Dictionary<string, object> retVal = new System.Collections.Generic.Dictionary<string, object>();
                retVal.Add("dateOfImpressions", sessionEndTimeStamp);
                retVal.Add("campaignMessage", campaignMessage);
                retVal.Add("impressionsShown", impressionsShown);
                return retVal;
            }

        }



        /// <summary>
        /// Counts display time for the current session against the remaining daily cap, at 10
        /// duration units per impression.
        /// </summary>
        private class ImpressionBuffer
        {
            private float durationAvailable;
            private float durationSeen;
            public String campaignMessage;

            private ImpressionBuffer() { }

            /// <summary>
            /// Capacity is cap times 10, so a cap of 700 allows 7000 units. A zero cap gives zero
            /// capacity, and the first positive Consume overflows. The campaign ID becomes
            /// campaignMessage for a fresh ShownImpressionsSet.
            /// </summary>
            public static ImpressionBuffer FromCampaign(Campaign campaign)
            {
                return new ImpressionBuffer()
                {
                    durationAvailable = campaign.FrequencyCap * 10,
                    durationSeen = 0,
                    campaignMessage = campaign.campaignID
                };
            }

            public void Consume(float duration)
            {
                durationSeen += duration;

                // Past capacity, the total is clamped and both full-consumption notifications
                // fire. Because the clamped total equals capacity, every later positive duration
                // fires them again, while a zero duration does not.
                if(durationSeen > durationAvailable)
                {
                    durationSeen = durationAvailable;
                    SDK.OnCampaignFullyConsumed();
                    SDK.Events.CampaignFullyConsumed();
                }
            }

            public int ImpressionsSeenThisSession { get {
                    // Truncating division, so 25 units count as 2 impressions.
                    return (int)(durationSeen / 10.0f);
                } }
        }

        /// <summary>
        /// Server time text, passed to BerkleyTime.SyncWithCorrectTimestamp once parsing is done.
        /// </summary>
        String serverDate;

        public String appUrl;
        /// <summary>
        /// Taken from the reply's "message" field. It names the impressions file and is exposed as
        /// Message.
        /// </summary>
        String campaignID;
        public String iconUrl;
        public String title;
        public String category;
        public String desc;
        public float rating;

        int adCount;
        /// <summary>
        /// Sized to adCount, but only slot 0 is filled, with an ad of index 1; any other slots stay
        /// null.
        /// </summary>
        IngameAd[] torlaraAds;

        /// <summary>
        /// Impressions still allowed today, after AdjustFrequencyCapWithTodaysImpressions subtracts
        /// what earlier sessions showed.
        /// </summary>
        int frequencyCap;

        Runtime.Caching.Cache cache;

        ImpressionBuffer campaignBuffer;

        /// <summary>
        /// Today's saved record, or null when there is no file or the file was from another day.
        /// </summary>
        ShownImpressionsSet oldImpressionsSet = null;


        /// <summary>
        /// Every field read here without a null check must be present and quoted, or this method
        /// throws.
        /// </summary>
        internal static Campaign CreateFromJSONResponse(String response)
        {
            JSONObject jobj = new JSONObject(response);
            Campaign retVal = new Campaign();

            retVal.serverDate = jobj["serverDate"].ToString().Split(new char[] { '"' })[1];
            retVal.campaignID = jobj["message"].ToString().Split(new char[] { '"' })[1];

            //Parsing ad count, defaulting to "1" when missing and "0" when unparsable
            retVal.adCount = 1;
            JSONObject adCount = jobj["adCount"];
            if (adCount != null)
            {
                int test = 0;
                bool success = int.TryParse(adCount.ToString(), out test);
                if (!success)
                {
                    // A number sent as a quoted string fails the first parse, so the quotes are
                    // stripped and it is parsed again; a quoted 5 ends as 5.
                    success = int.TryParse(adCount.ToString().Split(new char[] { '"' })[1], out test);
                }

                if (success)
                {
                    retVal.adCount = test;
                }
                else
                {
                    retVal.adCount = 0;
                }
            }

            //Parsing frequency cap, defaulting to "1000" when missing and "10000" when unparsable
            retVal.frequencyCap = 1000;
            JSONObject freqCap = jobj["frequencyCap"];
            if (freqCap != null)
            {
                int test = 0;
                bool success = int.TryParse(freqCap.ToString(), out test);
                if (!success)
                {
                    success = int.TryParse(freqCap.ToString().Split(new char[] { '"' })[1], out test);
                }

                if (success)
                {
                    retVal.frequencyCap = test;
                }
                else
                {
                    retVal.frequencyCap = 10000;
                }
            }

            // Must run after campaignID is set, because the ID names the file, and before
            // ImpressionBuffer.FromCampaign, which sizes the buffer from the lowered cap.
            retVal.AdjustFrequencyCapWithTodaysImpressions();

            // A negative adCount from the reply makes this allocation throw.
            retVal.torlaraAds = new IngameAd[retVal.adCount];

            retVal.rating = float.Parse(jobj["rating"].ToString().Split(new char[] { '"' })[1]);
            retVal.category = jobj["category"].ToString().Split(new char[] { '"' })[1];
            retVal.iconUrl = jobj["iconUrl"].ToString().Split(new char[] { '"' })[1];
            retVal.appUrl = jobj["appUrl"].ToString().Split(new char[] { '"' })[1];
            retVal.title = jobj["title"].ToString().Split(new char[] { '"' })[1];
            retVal.desc = jobj["desc"].ToString().Split(new char[] { '"' })[1];


            // With adCount 0 the array is empty and IsEmpty is true, so AdIcon returns null and
            // the download step returns early.
            if (retVal.adCount > 0) retVal.torlaraAds[0] = IngameAd.FromParams(1, retVal.iconUrl, retVal.appUrl);
            retVal.campaignBuffer = ImpressionBuffer.FromCampaign(retVal);

            Utils.BerkleyTime.SyncWithCorrectTimestamp(retVal.serverDate);

            return retVal;
        }

        /// <summary>
        /// Reads the campaign's impressions file, if there is one, and keeps it only when it was
        /// saved on the current day. For example, a cap of 1000 with 300 shown earlier today leaves
        /// 700, and 1200 shown leaves 0. A file from another day is discarded and deleted, which
        /// leaves the full cap. A file that fails to parse throws from here.
        /// </summary>
        private void AdjustFrequencyCapWithTodaysImpressions()
        {
            String fullImpressionsPath = DataAccess.LocalPaths.prophetDirectory + campaignID + ".txt";

            if (System.IO.File.Exists(fullImpressionsPath))
            {
                String fileContents = System.IO.File.ReadAllText(fullImpressionsPath);

                oldImpressionsSet = ShownImpressionsSet.FromJSON(fileContents);

                System.DateTime now = Utils.BerkleyTime.GetUTCNow();

                System.DateTime lastImpressionDateTime = Utils.TimeManip.ToHumanTime(oldImpressionsSet.sessionEndTimeStamp);
                
                if (now.Date == lastImpressionDateTime.Date &&
                    now.Month == lastImpressionDateTime.Month &&
                    now.Year == lastImpressionDateTime.Year)
                {
                    if (oldImpressionsSet.impressionsShown >= FrequencyCap)
                    {
                        frequencyCap = 0;
                        return;
                    }
                    else
                    {
                        frequencyCap -= oldImpressionsSet.impressionsShown;
                    }
                }
                else
                {
                    // Clearing the record makes SaveImpressions start a fresh daily count. A
                    // failed delete is only logged, and the next save overwrites the file anyway.
                    oldImpressionsSet = null;
                    try
                    {
                        System.IO.File.Delete(fullImpressionsPath);
                    }
                    catch
                    {
                        Console.Log("Could not delete outdated impressions file. Check hard disk access.");
                    }
                }

                
            }
        }

        /// <summary>
        /// This and the other cache forwarders need InjectCache to have run first; with no cache
        /// attached they throw.
        /// </summary>
        internal void ClearCache()
        {
            cache.Clear();
        }

        /// <summary>
        /// Reached from TorlaraCampaignDownloadResource once an ad file is on disk; the cache is
        /// told which ad by its index.
        /// </summary>
        internal void HandleOnAdImageDownloaded(IngameAd ad)
        {
            cache.HandleOnAdImageDownloaded(ad.Index);
        }

        internal void ConsumeBuffer(float duration)
        {
            campaignBuffer.Consume(duration);
        }

        /// <summary>
        /// Writes today's running total for this campaign to the impressions file; write failures
        /// are logged, not thrown. RuntimeClient calls this in Refresh, StandBy and Terminate.
        /// </summary>
        internal void SaveImpressions()
        {
            if (campaignBuffer == null) return;

            String fullImpressionsPath = DataAccess.LocalPaths.prophetDirectory + campaignID + ".txt";

            ShownImpressionsSet updatedImpressions = ShownImpressionsSet.CreateForThisSession(oldImpressionsSet, campaignBuffer);

            try
            {
                System.IO.File.WriteAllText(fullImpressionsPath, updatedImpressions.ToString());
            }
            catch
            {
                Console.Log("Could not write updated impressions file.");
            }
        }


        /// <summary>
        /// Uses cache ID 1, the index given to the only ad built in CreateFromJSONResponse. Returns
        /// null when no cache is attached, there are no ads, or the image is not cached yet.
        /// </summary>
        public UnityEngine.Texture2D AdIcon
        {
            get
            {
                if (cache != null && !IsEmpty && cache.IsAdCachedForID(1))
                {
                    return cache.GetCachableByID(1).AdTexture;
                }

                return null;
            }
        }


        internal void InjectCache(Runtime.Caching.Cache cache)
        {
            Console.Log("Creating ad texture cache...");
            this.cache = cache;
            this.cache.UseCampaign(this);
        }

        internal IngameAd[] Ads
        { get { return torlaraAds; } }

        internal int AdCount { get { return adCount; } }

        internal String Message
        {
            get
            {
                return campaignID;
            }
        }

        /// <summary>
        /// True when the reply gave an adCount of 0.
        /// </summary>
        internal bool IsEmpty { get {
                return Ads == null || Ads.Length == 0;
            } }

        internal int FrequencyCap {  get {
                return frequencyCap;
            } }

        internal Runtime.Caching.Cachable GetCachableByID(int id)
        {
            return cache.GetCachableByID(id);
        }

        internal bool IsAdCachedForID(int id)
        {
            return cache.IsAdCachedForID(id);
        }

        internal void RequestCachingForID(int id)
        {
            cache.RequestCachingForID(id);
        }

        /// <summary>
        /// Campaign ID followed by each ad's text, one ad per line.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder retVal = new System.Text.StringBuilder();

            retVal.Append(campaignID);

            for (int i = 0; i < torlaraAds.Length; i++)
            {
                retVal.Append(torlaraAds[i].ToString());
                retVal.Append('\n');
            }

            return retVal.ToString();
        }
    }
}
