/*
 * Starts downloading a campaign's ad images and passes each finished download to the campaign, so
 * its cache learns the image is available.
 */
using System;
using System.Collections.Generic;


namespace Torlara.Domain.Ads
{
    internal class TorlaraCampaignDownloadResource
    { 
        Campaign assignedCampaign;

        internal TorlaraCampaignDownloadResource(Campaign campaign)
        {
            this.assignedCampaign = campaign;
        }

        public void DownloadCampaign()
        {
            // Only the first ad is fetched, matching CreateFromJSONResponse, which fills only slot
            // 0. An empty campaign returns before any executor is made.
            IngameAd[] ads = assignedCampaign.Ads;
            if (ads.Length == 0) return;
            List<TorlaraAdDownloadExecutor> downloadExecutors = new List<TorlaraAdDownloadExecutor>();

            downloadExecutors.Add(new TorlaraAdDownloadExecutor());

            Console.Log("Downloading ads...");
            downloadExecutors[downloadExecutors.Count - 1].Download(ads[0], this);
        }

        public void AdDownloaded(IngameAd adDownloaded)
        {
            Console.Log("Ad Texture found/downloaded");
            assignedCampaign.HandleOnAdImageDownloaded(adDownloaded);
        }
    }
}
