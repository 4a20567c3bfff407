using System.IO;
using Xunit;

namespace Torlara.Tests.Jobs
{
    // One run online: start, click, pause and resume, a new level, quit.
    public class OnlineRun
    {
        internal readonly GameRun Run = new GameRun();
        internal readonly string Output;

        public OnlineRun()
        {
            // The script runs once for the whole class, and every test below reads this one output
            // and server log. Changing a command or a wait here changes what all of them see.
            Output = Run.Play("wait 6", "status", "click", "pause", "wait 2", "resume", "wait 6", "status", "level", "wait 3", "quit");
        }
    }

    /// <summary>
    /// With IClassFixture, xUnit builds one OnlineRun for every test in this class, so these tests
    /// only read the shared run and never play their own.
    /// </summary>
    public class OnlineJobTests : IClassFixture<OnlineRun>
    {
        private readonly GameRun run;
        private readonly string output;

        public OnlineJobTests(OnlineRun online)
        {
            run = online.Run;
            output = online.Output;
        }

        [Fact]
        public void StartFetchesCachesAndShowsTheAd()
        {
            Assert.Contains("POST http://ads-server.example:", run.ServerOutput.ToString());
            Assert.Contains("/api/v4/hermes Game_ID=job-game&", run.ServerOutput.ToString());
            Assert.Contains("Adjusted the local clock", output);
            Assert.Contains("Event: OnCampaignFetched", output);
            Assert.Contains("Event: OnCampaignCached", output);
            Assert.Equal(File.ReadAllBytes(Path.Combine(run.DataFolder, "icon.png")), File.ReadAllBytes(run.TorlaraFile("hermes/icon.png")));
            Assert.Contains("state=Initialized billboard=ad", output);
        }

        [Fact]
        public void ClickableAdGivesTheCampaignsValuesAndAClickIsReportedThenOpensTheApp()
        {
            Assert.Contains("Status: ready=True title=Star Racer rating=4.5 category=Racing description=Race across the galaxy. texture=True", output);
            Assert.Contains("/api/v4/click/report imei=unknownIdentifier&campaignID=campaign-torlara-demo&gameID=job-game", run.ServerOutput.ToString());
            Assert.Contains("Application.OpenURL: http://apps.example/star-racer", output);
        }

        [Fact]
        public void QuitUploadsTheSessionSavesTheLogsAndQuits()
        {
            Assert.Contains("/api/v4/sessions {\"gameID\":\"job-game\",\"platform\":\"WinEditor\"", run.ServerOutput.ToString());
            Assert.Contains("campaign-torlara-demo>", run.ServerOutput.ToString());
            Assert.Contains("***TORLARA_SESSION_ENDED AT", File.ReadAllText(run.TorlaraFile("logs.txt")));
            Assert.False(File.Exists(run.TorlaraFile("prophet/job-game.txt")));
            Assert.EndsWith("The game quit.", output.Trim());
        }

        [Fact]
        public void PauseUploadsTheSessionIntoStandbyAndResumeShowsANewlyFetchedAd()
        {
            // Each slice runs from the first echo of its command to the end of the output. If the
            // echo is missing, IndexOf gives -1 and Substring throws, which fails the test.
            string paused = output.Substring(output.IndexOf("> pause"));
            string resumed = output.Substring(output.IndexOf("> resume"));

            // The slice is passed as the message, so a failure shows what happened after pause.
            Assert.True(paused.IndexOf("Current session info upload attempt successful.") < paused.IndexOf("SDK state changed to Standby"), paused);
            Assert.Contains("Requesting ads...", resumed);
            Assert.Contains("Event: OnCampaignCached", resumed);
            Assert.Contains("state=Initialized billboard=ad", resumed);
            // The ad is fetched twice, at start and after resume. The session is uploaded twice,
            // at pause and at quit.
            Assert.Equal(2, GameRun.Count(run.ServerOutput, "/api/v4/hermes"));
            Assert.Equal(2, GameRun.Count(run.ServerOutput, "/api/v4/sessions"));
        }

        [Fact]
        public void SessionKeepsEachLevelsViewingTimes()
        {
            string server = run.ServerOutput.ToString();
            string lastSession = server.Substring(server.LastIndexOf("/api/v4/sessions"));

            Assert.Contains("2 level(s) had TORLARA ad displays", output);
            // The "level" command starts level 1. The last upload must hold viewing times for both
            // level 0 and level 1.
            Assert.Matches("\"0\":\"[^\"]*campaign-torlara-demo>[0-9.]+\",\"1\":\"[^\"]*campaign-torlara-demo>", lastSession);
        }
    }

    public class JobTests
    {
        [Fact]
        public void QuitOfflineStoresTheSessionAndTheNextStartUploadsIt()
        {
            GameRun run = new GameRun();
            // The server is stopped before quit, so the session cannot be uploaded and is written
            // to the prophet file instead.
            run.Play("wait 6", "status", GameRun.StopServer, "wait 5", "quit");
            string stored = File.ReadAllText(run.TorlaraFile("prophet/job-game.txt")).Trim();
            Assert.StartsWith("{\"gameID\":\"job-game\"", stored);

            // This second Play uses the same run and data folder, so its start must find the
            // stored line and send it unchanged.
            string output = run.Play("wait 6", "quit");

            Assert.Contains("/api/v4/sessions " + stored, run.ServerOutput.ToString());
            Assert.Contains("All offline session(s) uploaded successfully.", output);
        }

        [Fact]
        public void PauseWhenTheSpeedTestFoundTheNetworkOfflineStoresTheSession()
        {
            GameRun run = new GameRun();
            // The server stops after the first pause and resume. The wait of 12 gives the online
            // check time to fail its attempts, so the second pause must save offline and not try
            // to upload.
            string output = run.Play("wait 6", "pause", "wait 1", "resume", "wait 1.5", "status", GameRun.StopServer, "wait 12", "pause", "wait 1", "quit");
            // LastIndexOf picks the second pause, not the first.
            string paused = output.Substring(output.LastIndexOf("> pause"));

            Assert.Contains("Failed after 3 attemps", output);
            Assert.DoesNotContain("Failed to upload", paused);
            Assert.True(paused.IndexOf("Offline session save success.") < paused.IndexOf("SDK state changed to Standby"), paused);
            Assert.StartsWith("{\"gameID\":\"job-game\"", File.ReadAllText(run.TorlaraFile("prophet/job-game.txt")));
        }

        [Fact]
        public void SessionsThatFailToUploadAreStoredAndKeptUntilTheyCanBe()
        {
            GameRun run = new GameRun();
            // The pause and the quit both fail to upload while the server is down, so each one
            // stores a line.
            string output = run.Play("wait 6", "status", GameRun.StopServer, "wait 3", "pause", "wait 2", "resume", "wait 3", "quit");
            string[] stored = File.ReadAllLines(run.TorlaraFile("prophet/job-game.txt"));

            Assert.Contains("Failed to upload session data", output);
            Assert.Contains("No inventory!", output.Substring(output.IndexOf("> resume")));
            Assert.Contains("Some offline session(s) could not be uploaded.", output);
            // There is one line per stored session: the pause one first, then the quit one.
            Assert.Equal(2, stored.Length);
            Assert.Contains("campaign-torlara-demo>", stored[0]);
        }

        [Fact]
        public void AdThatFailsToDownloadIsNotCachedOrShown()
        {
            // The icon URL points to a file the server does not have, so the download fails and
            // the billboard keeps its default texture.
            string output = new GameRun(campaign => campaign["iconUrl"] = "http://ads-server.example:9500/missing.png").Play("wait 5", "status", "quit");

            Assert.DoesNotContain("Ad Texture found/downloaded", output);
            Assert.DoesNotContain("Event: OnCampaignCached", output);
            Assert.Contains("state=Initialized billboard=default", output);
        }

        [Fact]
        public void NoInventoryRaisesCampaignNotAvailable()
        {
            string output = new GameRun(hasCampaign: false).Play("wait 5", "status", "quit");

            Assert.Contains("No inventory!", output);
            Assert.Contains("Event: OnCampaignNotAvailable", output);
            Assert.Contains("Status: ready=False", output);
        }

        [Fact]
        public void FrequencyCapUsedUpSavesImpressionsAndFetchesTheCampaignAgain()
        {
            // A cap of 1 uses up the campaign after one impression. The checks use >= because the
            // number of refetches within 15 seconds depends on timing.
            GameRun run = new GameRun(campaign => campaign["frequencyCap"] = "1");
            string output = run.Play("wait 15", "status", "quit");

            Assert.Contains("\"impressionsShown\":1", File.ReadAllText(run.TorlaraFile("prophet/campaign-torlara-demo.txt")));
            Assert.True(GameRun.Count(run.ServerOutput, "/api/v4/hermes") >= 2);
            Assert.True(GameRun.Count(run.GameOutput, "Event: OnCampaignCached") >= 2, output);
        }
    }
}
