using System;
using System.IO;
using Torlara.DataAccess;
using Torlara.Domain.Ads;
using Torlara.Runtime.Caching;
using Torlara.Utils;
using Xunit;

namespace Torlara.Tests
{
    public class CampaignTests
    {
        public CampaignTests()
        {
            Sandbox.Ensure();
        }

        private static string ImpressionsPath(string id)
        {
            return LocalPaths.prophetDirectory + id + ".txt";
        }

        [Fact]
        public void ParsesTheCampaignAndSyncsTheClockToTheServerDate()
        {
            Campaign campaign = Sandbox.Campaign("parsed", serverDate: TimeManip.ToUnixTime(DateTime.UtcNow.AddHours(1)));

            Assert.Equal(new object[] { "parsed", "Star Racer", "Race.", "Racing", 4.5f, "http://apps.example/star" },
                new object[] { campaign.Message, campaign.title, campaign.desc, campaign.category, campaign.rating, campaign.appUrl });
            Assert.Equal("http://ads-server.example:9500/icons/icon.png", campaign.Ads[0].ServerPath);
            Assert.Equal(LocalPaths.hermesDirectory + "icon.png", campaign.Ads[0].LocalPath);
            Assert.InRange(BerkleyTime.GetUTCNow(), DateTime.UtcNow.AddMinutes(59), DateTime.UtcNow.AddMinutes(61));
            Sandbox.Campaign("parsed");
        }

        [Theory]
        [InlineData("", 1, 1000)]
        [InlineData(", \"adCount\": 1, \"frequencyCap\": 5", 1, 5)]
        [InlineData(", \"adCount\": \"1\", \"frequencyCap\": \"7\"", 1, 7)]
        [InlineData(", \"frequencyCap\": \"often\"", 1, 10000)]
        public void ParsesAdCountAndFrequencyCapWithTheirDefaults(string fields, int adCount, int frequencyCap)
        {
            Campaign campaign = Sandbox.Campaign("defaults", fields);

            Assert.Equal(adCount, campaign.AdCount);
            Assert.Equal(frequencyCap, campaign.FrequencyCap);
        }

        [Theory]
        [InlineData(0, 3, 7)]
        [InlineData(0, 12, 0)]
        [InlineData(-1, 3, 10)]
        public void TodaysSavedImpressionsLowerTheCap(int daysAgo, int impressionsShown, int frequencyCap)
        {
            string id = "lowered" + daysAgo + impressionsShown;
            File.WriteAllText(ImpressionsPath(id), "{\"dateOfImpressions\": \"" + TimeManip.ToUnixTime(DateTime.UtcNow.AddDays(daysAgo)) +
                "\", \"campaignMessage\": \"" + id + "\", \"impressionsShown\": " + impressionsShown + "}");

            Campaign campaign = Sandbox.Campaign(id, ", \"frequencyCap\": \"10\"");

            Assert.Equal(frequencyCap, campaign.FrequencyCap);
            Assert.Equal(daysAgo == 0, File.Exists(ImpressionsPath(id)));
            campaign.SaveImpressions();
            Assert.Contains("\"impressionsShown\":" + (daysAgo == 0 ? impressionsShown : 0), File.ReadAllText(ImpressionsPath(id)));
        }

        [Fact]
        public void CampaignWithAnUnparsableAdCountHasNoAdsToCacheShowOrDownload()
        {
            Campaign campaign = Sandbox.Campaign("no-ads", ", \"adCount\": \"many\"");
            campaign.InjectCache(new Cache());
            new TorlaraCampaignDownloadResource(campaign).DownloadCampaign();

            Assert.Equal(0, campaign.AdCount);
            Assert.True(campaign.IsEmpty);
            Assert.Null(campaign.AdIcon);
        }

        [Fact]
        public void SavedImpressionsAddUpOverSessions()
        {
            File.Delete(ImpressionsPath("saved"));
            Campaign first = Sandbox.Campaign("saved", ", \"frequencyCap\": \"5\"");
            first.ConsumeBuffer(25);
            first.SaveImpressions();

            Campaign second = Sandbox.Campaign("saved", ", \"frequencyCap\": \"5\"");
            second.ConsumeBuffer(10);
            second.SaveImpressions();

            Assert.Equal(3, second.FrequencyCap);
            Assert.Contains("\"impressionsShown\":3", File.ReadAllText(ImpressionsPath("saved")));
        }
    }
}
