/*
 * Downloads one ad's image file asynchronously with WebClient into the local hermes directory and,
 * on success, reports the ad back to the campaign download resource that requested it.
 */
using System;
using System.Net;
using UnityEngine;
using Torlara.DataAccess;

namespace Torlara.Domain.Ads
{
	internal class TorlaraAdDownloadExecutor
    {
        private WebClient webClient;

        public TorlaraAdDownloadExecutor()
        {
        
        }

        public void Download(IngameAd torlaraAdToDownload, TorlaraCampaignDownloadResource invokingCampaignDownloadResource)
        {
            if (webClient == null)
            {
                webClient = new WebClient();
            }

            // Failed or cancelled downloads end here without any callback. Each call subscribes
            // another handler to the same client.
            webClient.DownloadFileCompleted += (object sender, System.ComponentModel.AsyncCompletedEventArgs e) =>
            {
                if (e.Error == null && !e.Cancelled) invokingCampaignDownloadResource.AdDownloaded(torlaraAdToDownload);
            };

            webClient.DownloadFileAsync(new Uri(torlaraAdToDownload.ServerPath), LocalPaths.hermesDirectory + torlaraAdToDownload.FileName);
        }
    }
}
