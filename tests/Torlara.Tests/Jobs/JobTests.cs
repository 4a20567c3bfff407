using System.IO;
using Xunit;

namespace Torlara.Tests.Jobs
{
    // One run online: start, wait, status, click, quit.
    public class OnlineRun
    {
        internal readonly GameRun Run = new GameRun();
        internal readonly string Output;

        public OnlineRun()
        {
            Output = Run.Play("wait 6", "status", "click", "wait 2", "quit");
        }
    }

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
    }

    public class JobTests
    {
        [Fact]
        public void QuitOfflineStoresTheSessionAndTheNextStartUploadsIt()
        {
            GameRun run = new GameRun();
            run.Play("wait 6", "status", GameRun.StopServer, "wait 5", "quit");
            string stored = File.ReadAllText(run.TorlaraFile("prophet/job-game.txt")).Trim();
            Assert.StartsWith("{\"gameID\":\"job-game\"", stored);

            string output = run.Play("wait 6", "quit");

            Assert.Contains("/api/v4/sessions " + stored, run.ServerOutput.ToString());
            Assert.Contains("All offline session(s) uploaded successfully.", output);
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
            GameRun run = new GameRun(campaign => campaign["frequencyCap"] = "1");
            string output = run.Play("wait 15", "status", "quit");

            Assert.Contains("\"impressionsShown\":1", File.ReadAllText(run.TorlaraFile("prophet/campaign-torlara-demo.txt")));
            Assert.Contains("/api/v4/hermes", run.ServerOutput.ToString().Substring(run.ServerOutput.ToString().IndexOf("/api/v4/hermes") + 1));
            Assert.True(output.Split(new[] { "Event: OnCampaignCached" }, System.StringSplitOptions.None).Length > 2, output);
        }
    }
}
