using System.IO;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Torlara.DataAccess;
using Torlara.Domain.Ads;
using Torlara.Runtime.Caching;
using Torlara.Runtime.Display;
using Torlara.Runtime.Display.Data;
using Torlara.Runtime.Info;
using Torlara.Scheduling;
using UnityEngine;
using Xunit;

namespace Torlara.Tests
{
    public class RuntimeTests
    {
        public RuntimeTests()
        {
            Sandbox.Ensure();
        }

        /// <summary>
        /// This gives a set with one campaign viewed for the given seconds.
        /// </summary>
        private static ViewableSet Viewings(string campaignID, float seconds)
        {
            Viewable viewable = new Viewable(campaignID, null);
            viewable.IncrementDuration(seconds);
            ViewableSet set = new ViewableSet();
            set.Include(viewable);
            return set;
        }

        [Fact]
        public void SessionKeepsTheMergedViewingTimesOfEachLevelThatHadDisplays()
        {
            WinEditorSession session = new WinEditorSession("session-game");
            // Both deactivations fall in level 0, so they merge to camp>5.
            AdDisplay.Events.AdDisplayDeactivated(1, Viewings("camp", 2));
            AdDisplay.Events.AdDisplayDeactivated(1, Viewings("camp", 3));
            // Two scene loads skip level 1, which has no displays. The levels then have keys "0"
            // and "2", and the count is 2, not 3.
            Torlara.Events.SceneLoaded();
            Torlara.Events.SceneLoaded();
            AdDisplay.Events.AdDisplayDeactivated(1, Viewings("camp", 1.5f));
            session.End();
            // This comes after End, so it must not reach the session. Level 2 stays at 1.5.
            AdDisplay.Events.AdDisplayDeactivated(1, Viewings("camp", 9));

            string text = session.GetAsJSON();
            JObject json = JObject.Parse(text);
            Assert.Equal(2, session.GetLevelCount());
            // Stored sessions are read back one per line, so the JSON must be a single line.
            Assert.DoesNotContain("\n", text);
            Assert.Equal("camp>5", (string)json["levels"]["0"]);
            Assert.Equal("camp>1.5", (string)json["levels"]["2"]);
            Assert.Equal(new object[] { "session-game", "WinEditor", SDK.SDKVersion }, new object[] { (string)json["gameID"], (string)json["platform"], (string)json["sdkVersion"] });
            Assert.True((long)json["endTime"] >= (long)json["startTime"]);
        }

        [Fact]
        public void MergedViewingsAddUpAndLeaveBothSetsAsTheyWere()
        {
            ViewableSet first = Viewings("camp", 2);
            ViewableSet second = Viewings("camp", 3);

            // Add returns the merged set and leaves both of its inputs unchanged.
            Assert.Equal("camp>5", first.Add(second).ToString());
            Assert.Equal(new[] { "camp>2", "camp>3" }, new[] { first.ToString(), second.ToString() });
            Assert.Equal("", new ViewableSet().ToString());
        }

        [Fact]
        public void StoredSessionsAreReadBackOneALineThenCleared()
        {
            // Clearing first stops a backup left by an earlier test from being read.
            LocalData.ClearBackup();
            Assert.Equal(BackupReadResultScenario.FileNotFound, LocalData.ReadBackup().resultScenario);

            LocalData.WriteSessionJSON("{\"a\":1}");
            LocalData.WriteSessionJSON("{\"b\":2}");
            BackupReadResult result = LocalData.ReadBackup();
            LocalData.ClearBackup();

            Assert.Equal(BackupReadResultScenario.FileParsingSuccess, result.resultScenario);
            // Each write ends with a newline, so the read gives a trailing empty entry.
            Assert.Equal(new[] { "{\"a\":1}", "{\"b\":2}", "" }, result.content);
            Assert.False(File.Exists(LocalPaths.dataPath));
        }

        [Fact]
        public void CacheLoadsTheDownloadedAdOnceItsFileCanBeRead()
        {
            Campaign campaign = Sandbox.Campaign("cached");
            Cache cache = new Cache();
            campaign.InjectCache(cache);
            // The icon file is deleted, so loading cannot read it and AdIcon stays null. Writing
            // the file lets a later frame load it.
            File.Delete(campaign.Ads[0].LocalPath);
            int cachedID = 0;
            Cache.Events.AdCachedEventHandler onCached = (id, cachable) => cachedID = id;
            Cache.Events.OnAdCached += onCached;

            campaign.HandleOnAdImageDownloaded(campaign.Ads[0]);
            Sandbox.RunFrames(2);
            Assert.Null(campaign.AdIcon);

            byte[] icon = { 1, 2, 3 };
            File.WriteAllBytes(campaign.Ads[0].LocalPath, icon);
            Sandbox.RunFrames(2);
            Cache.Events.OnAdCached -= onCached;
            cache.HandleOnLifecycleQuit();

            Assert.Equal(1, cachedID);
            Assert.Equal(icon, campaign.AdIcon.GetRawTextureData());
        }

        [Fact]
        public void CacheMarksOnlyTheDownloadedAdAndGoesPastARepeatedRequest()
        {
            Campaign campaign = Sandbox.Campaign("two-ads", ", \"adCount\": 2");
            campaign.Ads[1] = IngameAd.FromParams(2, "http://ads-server.example:9500/icons/second.png", campaign.appUrl);
            Cache cache = new Cache();
            campaign.InjectCache(cache);
            File.WriteAllBytes(campaign.Ads[0].LocalPath, new byte[] { 1 });
            File.WriteAllBytes(campaign.Ads[1].LocalPath, new byte[] { 2 });

            campaign.HandleOnAdImageDownloaded(campaign.Ads[0]);
            // A repeated request for ad 1 after its download must not mark ad 2 as downloaded.
            campaign.RequestCachingForID(1);
            Assert.False(cache.GetCachableByID(2).IsDownloaded);
            campaign.HandleOnAdImageDownloaded(campaign.Ads[1]);
            Sandbox.RunFrames(3);
            cache.HandleOnLifecycleQuit();

            Assert.True(campaign.IsAdCachedForID(1));
            Assert.True(campaign.IsAdCachedForID(2));
        }

        [Fact]
        public void DisplayHiddenUntilTheAdIsCachedThenShowsItAndReportsItsViewingsOnDeactivation()
        {
            GameObject billboard = new GameObject("billboard");
            billboard.SetActive(false);
            Renderer renderer = billboard.AddComponent<Renderer>();
            Texture2D defaultTexture = new Texture2D(1, 1);
            renderer.material.mainTexture = defaultTexture;
            // The flag is set while the billboard is inactive, so the renderer is already hidden
            // when it activates.
            billboard.AddComponent<AdDisplay>().VisibleOnlyOnAdLoad = true;
            billboard.SetActive(true);
            Assert.False(renderer.enabled);
            Assert.Same(defaultTexture, renderer.material.mainTexture);

            Texture2D adTexture = new Texture2D(1, 1);
            Cachable cachable = new Cachable("icon.png", "shown");
            cachable.OnCached(adTexture);
            Cache.Events.AdCached(1, cachable);
            Assert.True(renderer.enabled);
            Assert.Same(adTexture, renderer.material.mainTexture);

            ViewableSet reported = null;
            // Only the first report is kept, from SetActive(false). Reports from reactivation or
            // Destroy are ignored.
            AdDisplay.Events.AdDisplayDeactivatedHandler onDeactivated = (id, set) => reported = reported ?? set;
            AdDisplay.Events.OnAdDisplayDeactivatedEvent += onDeactivated;
            billboard.SetActive(false);
            billboard.SetActive(true);
            Object.Destroy(billboard);
            AdDisplay.Events.OnAdDisplayDeactivatedEvent -= onDeactivated;
            // Both the default texture and the ad are listed at 0 seconds, because no frame ran
            // while they were shown.
            Assert.Equal("devAssignedTexture>0,shown>0", reported.ToString());
            Assert.Same(defaultTexture, renderer.material.mainTexture);
        }

        [Fact]
        public void LogsAreKeptWhenHiddenAndGivenWithTheSessionEndMarker()
        {
            // Resetting the static builder to null makes GetLogs hold only the end marker.
            typeof(Torlara.Console).GetField("stringBuilder", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Assert.StartsWith("***TORLARA_SESSION_ENDED AT ", Torlara.Console.GetLogs());
            StringWriter shown = new StringWriter();
            TextWriter standardOutput = System.Console.Out;
            System.Console.SetOut(shown);
            Torlara.Console.Disable();
            Torlara.Console.Log("hidden message");
            Torlara.Console.Enable();
            Torlara.Console.Log("shown message");
            System.Console.SetOut(standardOutput);

            string logs = Torlara.Console.GetLogs();
            Assert.Equal("TORLARA : shown message" + System.Environment.NewLine, shown.ToString());
            // A message logged while disabled is still kept in the logs, lines are joined by \n,
            // and the end marker comes last.
            Assert.Contains("hidden message\nshown message\n***TORLARA_SESSION_ENDED AT ", logs);
        }

        [Fact]
        public void JobQueueGoesOnAfterAJobThatThrows()
        {
            bool ran = false;
            // The first job throws and never calls Return. The second job must still run.
            JobQueue.Instance.Await(token => { throw new System.InvalidOperationException("failing job"); });
            JobQueue.Instance.Await(token => { ran = true; token.Return(); });
            Sandbox.RunFrames(2);

            Assert.True(ran);
        }

        [Fact]
        public void SdkFactsAreItsVersionContactAndGithub()
        {
            Assert.Equal(new[] { "4.6.2", "info@sdk-vendor.example", "http://www.github.com/sdk-vendor" }, new[] { SDK.SDKVersion, SDK.ContactEmail, SDK.GithubURL });
        }
    }
}
