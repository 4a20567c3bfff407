using System.Collections.Generic;
using Torlara.Runtime.Display;
using Torlara.Runtime.Display.Data;
using Torlara.Utils;

namespace Torlara.Runtime.Info
{
    // Session analytics: uploaded to the sessions route, or stored offline one a line.
    internal abstract class ASession
    {
        private string gameID;
        private SDK.RuntimeEnvironment platform;
        private long startTime;
        private long endTime;
        private int level;
        /// <summary>
        /// Keyed by a level counter that starts at 0 and rises on each scene load; each entry
        /// merges every set reported during that level.
        /// </summary>
        private Dictionary<int, ViewableSet> levelViewings = new Dictionary<int, ViewableSet>();

        protected ASession(string gameID, SDK.RuntimeEnvironment platform)
        {
            this.gameID = gameID;
            this.platform = platform;
            startTime = BerkleyTime.GetUTCNowInMilliseconds();

            AdDisplay.Events.OnAdDisplayDeactivatedEvent += HandleOnAdDisplayDeactivated;
            Torlara.Events.OnSceneLoaded += HandleOnSceneLoaded;
        }

        internal void End()
        {
            endTime = BerkleyTime.GetUTCNowInMilliseconds();

            // After this, further deactivations and scene loads are no longer counted into the
            // session.
            AdDisplay.Events.OnAdDisplayDeactivatedEvent -= HandleOnAdDisplayDeactivated;
            Torlara.Events.OnSceneLoaded -= HandleOnSceneLoaded;
        }

        private void HandleOnSceneLoaded()
        {
            level++;
        }

        private void HandleOnAdDisplayDeactivated(int id, ViewableSet set)
        {
            ViewableSet levelSet;
            // The first set for a level is stored as-is; later ones are merged into a new set.
            levelViewings[level] = levelViewings.TryGetValue(level, out levelSet) ? levelSet.Add(set) : set;
        }

        internal int GetLevelCount()
        {
            // Counts only levels in which a display was deactivated, not the scenes loaded.
            return levelViewings.Count;
        }

        internal string GetAsJSON()
        {
            Dictionary<int, string> levels = new Dictionary<int, string>();
            foreach (KeyValuePair<int, ViewableSet> levelViewing in levelViewings)
            {
                levels.Add(levelViewing.Key, levelViewing.Value.ToString());
            }

            Dictionary<string, object> json = new Dictionary<string, object>();
            json.Add("gameID", gameID);
            json.Add("platform", platform.ToString());
            json.Add("sdkVersion", SDK.SDKVersion);
            json.Add("startTime", startTime);
            // A session that has not ended reports the current time as its end.
            json.Add("endTime", endTime != 0 ? endTime : BerkleyTime.GetUTCNowInMilliseconds());
            json.Add("levels", levels);
            return MiniJSON.Serialize(json);
        }
    }
}
