/*
 * Static event hub: SDK code calls the raising methods, and game code or internal listeners
 * subscribe to the matching events. Campaign fetch, caching and unavailability are public, while
 * scene load, game quit and ad download stay internal. Each raiser checks for subscribers first,
 * because invoking an event with no handlers would throw.
 */
using Torlara.Domain.Ads;

namespace Torlara
{
    public class Events
    {
        internal delegate void SceneLoadHandler();

        internal static event SceneLoadHandler OnSceneLoaded;

        internal static void SceneLoaded()
        {
            if(OnSceneLoaded!=null) OnSceneLoaded.Invoke();
        }

        public delegate void CampaignFetchedHandler();

        public static event CampaignFetchedHandler OnCampaignFetched;

        internal static void CampaignFetch()
        {
            if(OnCampaignFetched!=null) OnCampaignFetched.Invoke();
        }

        public delegate void CampaignCachedHandler();

        public static event CampaignCachedHandler OnCampaignCached;

        /// <summary>
        /// Despite its name, this raises OnCampaignCached.
        /// </summary>
        internal static void AdCached()
        {
            if(OnCampaignCached!=null) OnCampaignCached.Invoke();
        }

        public delegate void CampaignNotAvailableHandler();

        public static event CampaignNotAvailableHandler OnCampaignNotAvailable;

        internal static void CampaignNotAvailable()
        {
            if(OnCampaignNotAvailable!=null) OnCampaignNotAvailable.Invoke();
        }

        internal delegate void GameQuitHandler();

        internal static event GameQuitHandler OnGameQuit;

        internal static void QuitGame()
        {
            if(OnGameQuit!=null) OnGameQuit.Invoke();
        }

        internal delegate void AdDownloadedHandler(IngameAd ad);

        internal static event AdDownloadedHandler OnAdDownloaded;

        internal static void AdDownloaded(IngameAd ad)
        {
            // Every subscriber receives the same ad instance.
            if (OnAdDownloaded != null) OnAdDownloaded(ad);
        }
    }
}
