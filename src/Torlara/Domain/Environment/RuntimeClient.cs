/*
 * Drives the SDK for one platform. Init sets up helpers, the session, local folders, the job queue
 * and the image cache, then starts a network speed test, requests a campaign from the ad server
 * and uploads sessions saved offline. A successful ad server reply builds the Campaign, attaches
 * the shared cache and starts the image download. Ad clicks are reported to the server and then
 * open the campaign's link on the main thread. StandBy and Terminate save impressions, then either
 * upload the session or store it locally depending on network state. Subclasses supply only
 * InitSession, which sets the session field.
 */
using System;
using System.Collections.Generic;
using Torlara.Runtime;
using Torlara.DataAccess;
using Torlara.Remote;
using Torlara.Remote.AdServer;
using Torlara.Utils;
using Torlara.Runtime.Info;
using System.Net;
using Torlara.Scheduling;
using Torlara.Remote.SessionUpload;
using System.Collections.Specialized;
using Torlara.Domain.Ads;
using Torlara.Runtime.Caching;
using System.Threading;
using Torlara.NetSpeedTestTools;

namespace Torlara.Domain.Environment
{
	internal abstract class RuntimeClient
    {
        /// <summary>
        /// A speed below this many Mbps counts as low bandwidth: 0.005 gives LowBandwidth and 2.0
        /// gives HighBandwidth, while a failed test gives Offline.
        /// </summary>
        private float minNetSpeedRequired = .01f;

        /// <summary>
        /// Set from the speed test callback through SetNetworkState; StandBy reads it to choose
        /// between the offline and online paths.
        /// </summary>
        private SDK.NetworkState networkState;
        protected ASession session;
        private Campaign campaign;
        private Cache cache;
        /// <summary>
        /// Background thread of an online standby upload, cleaned up by ManageUploadThreadOnQuit.
        /// </summary>
        private Thread threadedUploadJob;

        /// <summary>
        /// Default for a client with no platform session. Platform subclasses override it to assign
        /// session.
        /// </summary>
        protected virtual void InitSession(String gameID)
        {
            UnityEngine.Debug.Log("Attempting initialize in an unknown environment. The SDK will stop!");
        }

        /// <summary>
        /// Order matters here. The cache must exist before AttemptCreateOnlineCampaign, because its
        /// reply handler injects the cache into the new campaign. The session must also be created
        /// here, since StandBy and Terminate read it.
        /// </summary>
        internal void Init(String gameID)
		{
			MainThreadExecutor.Init();
			LifecycleHelper.Create();

			UnityEngine.Application.runInBackground = false;

			InitSession(gameID);
            LocalPaths.EnsureLocalStructure(gameID);
            JobQueue.Instance.Init();

            this.cache = new Cache();

            StartNetSpeedTests();
			AttemptCreateOnlineCampaign();
            ManageOfflineSessions();
        }

        /// <summary>
        /// Ends the current session and drops the campaign without saving its impressions, then
        /// repeats the platform part of Init. The existing cache, local folders and job queue are
        /// kept.
        /// </summary>
        internal void ReInit(String gameID)
        {
            session.End();
            campaign = null;

            Console.Log("Initializing platform client...");
            InitSession(gameID);
            Console.Log("Starting network speed tests...");
            StartNetSpeedTests();
            AttemptCreateOnlineCampaign();
            ManageOfflineSessions();
        }

        /// <summary>
        /// Saves the old campaign's impressions before dropping it, so a new campaign with the same
        /// ID starts from the updated daily count, then requests a new campaign.
        /// </summary>
        internal void Refresh()
        {
            if (campaign != null)
            {
                campaign.ClearCache();
                campaign.SaveImpressions();
            }
            campaign = null;

            AttemptCreateOnlineCampaign();
            ManageOfflineSessions();
        }

        private void StartNetSpeedTests()
        {
            new NetSpeedTestResource().RunSpeedTest(NetSpeedTestOptions.Default(), new SpeedTestResult()
            {
                resultValues = (result) =>
                {
                    if (!result.success) SetNetworkState(SDK.NetworkState.Offline);
                    else if (result.speedInMbps < minNetSpeedRequired) SetNetworkState(SDK.NetworkState.LowBandwidth);
                    else SetNetworkState(SDK.NetworkState.HighBandwidth);
                }
            });
        }
        #region Offline session management

        /// <summary>
        /// The backup is cleared right after reading, whatever the read result. Sessions that then
        /// fail to upload are written back by HandleOnOfflineSessionsUploaded.
        /// </summary>
        private void ManageOfflineSessions()
        {
            Console.Log("The SDK will now attempt to upload stored sessions...");

            BackupReadResult offlineSessionsReadingResult = LocalData.ReadBackup();

            LocalData.ClearBackup();

            switch (offlineSessionsReadingResult.resultScenario)
            {
                case BackupReadResultScenario.FileCorrupted: Console.Log("Offline sessions file corrupted!"); break;
                case BackupReadResultScenario.FileReadFailed: Console.Log("Offline sessions file read failed"); break;
                case BackupReadResultScenario.FileNotFound: Console.Log("Offline session file not found!"); break;
                case BackupReadResultScenario.FileParsingSuccess:
                    Console.Log("Offline session file found! Uploading it...");
                    UploadOfflineSessionInfo(offlineSessionsReadingResult.content);
                    break;
            }
        }

        private static void UploadOfflineSessionInfo(String[] offlineSessions)
        {
            // Null or empty entries are dropped, and the logged indices refer to the filtered
            // list. With nothing left, no upload is made.
            List<String> cleanOfflineSessions = new List<String>();

            for (int i = 0; i < offlineSessions.Length; i++)
            {
                if (!String.IsNullOrEmpty(offlineSessions[i]))
                {
                    cleanOfflineSessions.Add(offlineSessions[i]);
                    Console.Log("Uploadable offline session " + offlineSessions[i]+ " with Index "+(cleanOfflineSessions.Count -1));
                }
            }

            if (cleanOfflineSessions.Count == 0) return;

            Console.Log("Total uploadable offline sessions : " + cleanOfflineSessions.Count);

            SessionUploadResource sessionUploadResource = new SessionUploadResource();
            sessionUploadResource.UploadSessionJSONs(cleanOfflineSessions.ToArray(), HandleOnOfflineSessionsUploaded);
        }

        private static void HandleOnOfflineSessionsUploaded(SessionUploadResponse response)
        {
            // On failure, the response content is written back as session JSON so a later
            // ManageOfflineSessions run retries it.
            if (response.GetScenario() == SessionUploadResponse.Scenario.Fail)
            {
                Console.Log("Some offline session(s) could not be uploaded. They have been backed up and will be uploaded later.");
                LocalData.WriteSessionJSON(response.GetContent());
            }
            else
            {
                Console.Log("All offline session(s) uploaded successfully.");
            }
        }
        #endregion


        /// <summary>
        /// Same steps as the success branch of OnReceivedResponseHandler, fed a fixed text instead
        /// of a server reply.
        /// </summary>
        private void AttemptCreateStubCampaign()
        {
            LocalData.ClearStoredCampaign();

            String stubCampaignString = "Stub";

            campaign = Campaign.CreateFromJSONResponse(stubCampaignString);
            campaign.InjectCache(cache);
            SDK.SetSDKState(SDK.SDKState.Initialized);
            Events.CampaignFetch();
            AttemptCampaignDownload();
        }

        //To be called only when loading an ad from remote.
        private void AttemptCreateOnlineCampaign()
        {
            AdServerRequestExecutor requestExecutor = new AdServerRequestExecutor();

            Console.Log("Requesting ads...");


            // Form fields for the ad server: game ID, device identifier, the device description
            // from Device.GetAllAsString, and the SDK version.
            NameValueCollection parameters = new NameValueCollection();
            parameters.Add("Game_ID", SDK.GetGameID());
            parameters.Add("imei", Device.GetDeviceIdentifier());
            parameters.Add("flake", Device.GetAllAsString());
            parameters.Add("SDK_version", SDK.SDKVersion);

            requestExecutor.UploadValues(parameters, TorlaraRemoteGlossary.hermesApi, OnReceivedResponseHandler);
        }

        /// <summary>
        /// InjectCache must come before AttemptCampaignDownload, since a finished download reports
        /// to the campaign's cache. Every non-success case, including Fail from a network error, is
        /// reported as no inventory.
        /// </summary>
        private void OnReceivedResponseHandler(AdServerResponse response)
        {
            if (response.responseValues.ResponseCase == HermesResponseCase.Success)
            {
                LocalData.ClearStoredCampaign();

                campaign = Campaign.CreateFromJSONResponse(response.responseValues.JSONResponse);
                campaign.InjectCache(cache);
                SDK.SetSDKState(SDK.SDKState.Initialized);
                Events.CampaignFetch();
                AttemptCampaignDownload();
            }
            else
            {
                Console.Error("No inventory!");
                Events.CampaignNotAvailable();
            }
        }

        private void AttemptCampaignDownload()
        {
            UnityEngine.Debug.Log("Starting campaign download...");

            TorlaraCampaignDownloadResource campaignDownloadResource = new TorlaraCampaignDownloadResource(campaign);
            campaignDownloadResource.DownloadCampaign();
        }


        #region Ad interactions

        /// <summary>
        /// Reports the click to the server and opens the ad's URL once the report completes,
        /// whether or not the report succeeded.
        /// </summary>
        internal void OnAdClicked()
        {
            if(campaign == null)
            {
                return;
            }

            NameValueCollection parameters = new NameValueCollection();
            parameters.Add("imei", Device.GetDeviceIdentifier());
            parameters.Add("campaignID", campaign.Message);
            parameters.Add("gameID", SDK.GetGameID());

            WebClient clickReportWebClient = new WebClient();
            clickReportWebClient.UploadValuesCompleted += HandleOnUploadValuesCompleted;

            clickReportWebClient.UploadValuesAsync(new Uri(TorlaraRemoteGlossary.clickReportRoute), parameters);
        }

        private void HandleOnUploadValuesCompleted(object sender, UploadValuesCompletedEventArgs e)
        {
            // Opening the URL is queued to MainThreadExecutor rather than done inside the
            // WebClient completion handler.
            MainThreadExecutor.Queue(OpenAdURL);
        }

        private void OpenAdURL()
        {
            // Checked again because Refresh may have cleared the campaign while the report was in
            // flight.
            if(campaign != null)
            {
                UnityEngine.Application.OpenURL(campaign.appUrl);
            }
        }

        /// <summary>
        /// These return null, or -1 for Rating, when no campaign has been built; HasCampaign also
        /// requires at least one ad.
        /// </summary>
        internal bool HasCampaign {  get { return campaign != null && campaign.IsEmpty == false; } }
        internal String AppUrl { get { return campaign != null ? campaign.appUrl : null; } }
        internal UnityEngine.Texture2D AdIcon { get { return campaign != null ? campaign.AdIcon : null; } }
        internal String Title { get { return campaign != null ? campaign.title : null; } }
        internal float Rating { get { return campaign != null ? campaign.rating : -1; } }
        internal String Category { get { return campaign != null ? campaign.category : null; } }
        internal String Description { get { return campaign != null ? campaign.desc : null; } }

        #endregion

        #region Management flow

        /// <summary>
        /// Picks its path from the speed-test network state, whereas Terminate asks
        /// ConnectivityChecker. Both save impressions first, so the count survives either path.
        /// </summary>
        internal void StandBy()
        {
            Console.Log(session.GetLevelCount() + " level(s) had TORLARA ad displays");
            SDK.SetSDKState(SDK.SDKState.Closing);
            if (campaign != null)
            {
                campaign.SaveImpressions();
            }

            if (networkState == SDK.NetworkState.Offline)
            {
                OfflineStandBy();
            }
            else
            {
                OnlineStandBy();
            }
        }

        internal void Terminate()
        {
            Console.Log(session.GetLevelCount() + " level(s) had TORLARA ad displays");
            SDK.SetSDKState(SDK.SDKState.Closing);
            if (campaign != null)
            {
                campaign.SaveImpressions();
            }

            if (ConnectivityChecker.IsOnline == false)
            {
                OfflineTerminate();
            }
            else
            {
                OnlineTerminate();
            }
        }

        /// <summary>
        /// Stores the session and logs locally, then queues Application.Quit on the main thread.
        /// </summary>
        private void OfflineTerminate()
        {
            SaveCurrentSession();
            SaveCurrentLogs();
            RequestForTermination();
        }

        /// <summary>
        /// Same local saves as OfflineTerminate, but sets Standby instead of quitting.
        /// </summary>
        private void OfflineStandBy()
        {
            SaveCurrentSession();
            SaveCurrentLogs();
            SDK.SetSDKState(SDK.SDKState.Standby);
        }

        private void OnlineTerminate()
        {
            UploadCurrentSession(TerminateOnSessionUpload);
        }

        /// <summary>
        /// Uploads on a new thread, kept in threadedUploadJob so ManageUploadThreadOnQuit can abort
        /// and join it.
        /// </summary>
        private void OnlineStandBy()
        {
            threadedUploadJob = new Thread(() =>
            {
                UploadCurrentSession(StandyByOnSessionUpload);
            });

            threadedUploadJob.Start();
        }

        private void UploadCurrentSession(SessionUploadResource.Subscriptions.OnDoneHandler onUploaded)
        {
            SessionUploadResource sessionUploadResource = new SessionUploadResource();
            sessionUploadResource.UploadSessionJSON(session.GetAsJSON(), onUploaded);
        }

        /// <summary>
        /// A failed upload falls back to a local save. Quitting is deferred to the callback passed
        /// to JobQueue.Instance.Await.
        /// </summary>
        private void TerminateOnSessionUpload(SessionUploadResponse response)
        {
            if (response.GetScenario() == SessionUploadResponse.Scenario.Success)
            {
                Console.Log("Current session info upload attempt successful.");
            }
            else
            {
                Console.Error("Failed to upload session data. The data has been backed up offline");
                SaveCurrentSession();
            }

            SaveCurrentLogs();
            SDK.SetSDKState(SDK.SDKState.Terminated);
            JobQueue.Instance.Await(t =>
            {
                UnityEngine.Debug.Log("QUIT!");
                UnityEngine.Application.Quit();
            });
        }

        /// <summary>
        /// A failed upload is saved locally, then the upload thread is cleaned up, logs are saved
        /// and the state becomes Standby.
        /// </summary>
        private void StandyByOnSessionUpload(SessionUploadResponse response)
        {
            if (response.GetScenario() == SessionUploadResponse.Scenario.Success)
            {
                Console.Log("Current session info upload attempt successful.");
            }
            else
            {
                Console.Log("Failed to upload session data");
                SaveCurrentSession();
            }

            ManageUploadThreadOnQuit();
            SaveCurrentLogs();
            SDK.SetSDKState(SDK.SDKState.Standby);
        }

        /// <summary>
        /// Failures are logged and swallowed, so callers go on to save logs and quit either way;
        /// SaveCurrentLogs follows the same rule.
        /// </summary>
        private void SaveCurrentSession()
        {
            Console.Log("Saving session data offline...");
            try
            {
                LocalData.WriteSessionJSON(session.GetAsJSON());
                Console.Log("Offline session save success.");
            }
            catch
            {
                Console.Log("Offline session save failed!");
            }

        }

        private void SaveCurrentLogs()
        {
            Console.Log("Saving logs...");
            try
            {
                LocalData.WriteLogs();
                Console.Log("Log saving success.");
            }
            catch
            {
                Console.Log("Log saving failed!");
            }

        }

        /// <summary>
        /// Join after Abort waits for the thread to end before the reference is cleared. Does
        /// nothing when no thread was started.
        /// </summary>
        private void ManageUploadThreadOnQuit()
        {
            if (threadedUploadJob != null)
            {
                threadedUploadJob.Abort();
                threadedUploadJob.Join();
                threadedUploadJob = null;
            }
        }

        private void RequestForTermination()
        {
            MainThreadExecutor.Queue(ApplicationQuit);
        }

        private void ApplicationQuit()
        {
            UnityEngine.Application.Quit();
        }

        /// <summary>
        /// Unlike the other exits, saves logs before the session and skips the impression save and
        /// any upload.
        /// </summary>
        internal void ForceQuit()
        {
            SaveCurrentLogs();
            SaveCurrentSession();
            RequestForTermination();
        }
        #endregion

        #region Cache Stuff


        internal SDK.NetworkState GetNetworkState()
        {
            return networkState;
        }

        internal void SetNetworkState(SDK.NetworkState state)
        {
            networkState = state;
        }

        /// <summary>
        /// Ids are checked against AdCount, so with AdCount 1, id 1 may be served and id 2 returns
        /// null. The only ad built uses id 1.
        /// </summary>
        internal Cachable GetCachedAdForID( int id)
        {
            if (campaign == null) return null;

            if (campaign.AdCount < id) return null;

            if (campaign.IsAdCachedForID(id))
            {
                return campaign.GetCachableByID(id);
            }

            return null;
        }

        internal void RequestCachingForID(int id)
        {
            if (campaign == null) return;

            if (campaign.AdCount < id) return;

            campaign.RequestCachingForID(id);
        }

        /// <summary>
        /// Takes a zero-based array index, unlike the ids above: index 0 returns the ad whose Index
        /// is 1.
        /// </summary>
        internal IngameAd GetAdByIndex(int index)
        {
            if (campaign == null) return null;

            if(campaign.Ads.Length > index)
            {
                return campaign.Ads[index];
            }

            return null;
        }

        /// <summary>
        /// Ignored while no campaign exists, for example before the ad server replies.
        /// </summary>
        internal void ConsumeCampaignBuffer(float duration)
		{
            if (campaign != null)
            {
                campaign.ConsumeBuffer(duration);
            }
		}
		#endregion
	}
}
