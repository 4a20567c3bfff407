/*
 * Loads downloaded ad images from disk into textures, one at a time, and announces each one
 * through Events.AdCached. Ads are addressed by 1-based IDs that map to index ID-1 in cachables,
 * which UseCampaign builds from the campaign's ads. Requests wait in the requestedIDs queue. A
 * polling enumerator started by the constructor checks the head of the queue twice a second and
 * starts ProcessCachingRequest when that entry is downloaded but neither loading nor loaded.
 * Entries in other states leave the queue, and the poller stops on the lifecycle quit event.
 */
namespace Torlara.Runtime.Caching {
    using UnityEngine;
    using Utils;
    using Domain.Ads;
    using System.Collections;
    using System.Collections.Generic;
    internal class Cache {
        Task updaterTask;
        CoRoutine cachingCoRoutine;
        /// <summary>
        /// A FIFO of 1-based IDs in which only the head is examined; ProcessCachingRequest reads
        /// the head again, so the head must not change between the poll and the start of the load.
        /// </summary>
        List<int> requestedIDs;
        Cachable[] cachables;

        internal Cache()
        {
            requestedIDs = new List<int>();
            StartUpdater();
            // Unsubscribed in HandleOnLifecycleQuit before the poller stops.
            LifecycleHelper.Events.OnLifecycleQuit += HandleOnLifecycleQuit;
        }

        internal void UseCampaign(Campaign campaign)
        {
            CreateCachables(campaign);
        }

        internal void Clear()
        {
            cachables = null;
            requestedIDs.Clear();
        }

        void CreateCachables(Campaign campaign)
        {
            IngameAd[] ads = campaign.Ads;
            // Sized by AdCount while reading ads by index, so AdCount must not exceed ads.Length.
            this.cachables = new Cachable[campaign.AdCount];
            for (int ii = 0; ii < cachables.Length; ii++)
            {
                cachables[ii] = new Cachable(ads[ii].LocalPath, campaign.Message);
            }
        }
        
        internal void HandleOnAdImageDownloaded(int index)
        {
            cachables[index].OnDownloaded();
            // Converts the 0-based index to an ID: index 0 queues ID 1.
            requestedIDs.Add(index + 1);
        }
       
        #region Daemon   
        const float UpdaterFrequencyInHz = 2;
        internal void HandleOnLifecycleQuit()
        {
            LifecycleHelper.Events.OnLifecycleQuit -= HandleOnLifecycleQuit;
            Terminate();
        }
        void StartUpdater()
        {
            if (updaterTask != null && updaterTask.Running)
                return;
            updaterTask = new Task(Updater(UpdaterFrequencyInHz));
            updaterTask.Start();

        }
        private void StopUpdater()
        {
            if (updaterTask != null && updaterTask.Running)
            {
                updaterTask.Stop();
                updaterTask = null;
            }
        }
        IEnumerator Updater(float frequency)
        {
            // 2 Hz gives 0.5 s between checks.
            float duration = 1.0f / frequency;
            while (true)
            {
                if (requestedIDs.Count != 0)
                {
                    Cachable cachable = cachables[requestedIDs[0] - 1];
                    // The IsCaching check stops a second loader from starting for the same entry
                    // while the first is running; the ID stays at the head until its load
                    // succeeds.
                    if (cachable.IsDownloaded && !cachable.IsCached && !cachable.IsCaching)
                    {

                        cachingCoRoutine = new CoRoutine();
                        cachingCoRoutine.LazyCreate(ProcessCachingRequest(),
                            "AdLoadForIndex : " + requestedIDs[0], true);

                    }
                    else if (!cachable.IsCaching)
                    {
                        // Reached when the head entry is already cached or not yet downloaded;
                        // either way it is dropped so the queue can move on.
                        requestedIDs.RemoveAt(0);
                    }
                }
                yield return new WaitForSeconds(duration);
            }
        }
        IEnumerator ProcessCachingRequest()
        {
            // Example: a head ID of 3 means index 2.
            int indexToBeCached = requestedIDs[0] - 1;
            int idToBeCached = indexToBeCached + 1;
            cachables[indexToBeCached].OnCaching();
            WWW imageLoader = new WWW(cachables[indexToBeCached].LocalPath);
            yield return imageLoader;
            // WWW reports success with an empty or null error string.
            if (string.IsNullOrEmpty(imageLoader.error))
            {
                Texture2D loadedImage = imageLoader.textureNonReadable;
                cachables[indexToBeCached].OnCached(loadedImage);
                requestedIDs.RemoveAt(0);
                Console.Log("Cached ad");
                Cachable cachable = cachables[indexToBeCached];

                Events.AdCached(idToBeCached, cachable);
            }
            else
            {
                // Going back to Downloaded and leaving the ID at the head makes the next poll
                // retry the same image.
                cachables[indexToBeCached].OnDownloaded();
                Console.Error("Error caching from drive");
            }
        }

        private void Terminate()
        {
            Console.Log("Torlara cache terminating...");
            StopUpdater();
            requestedIDs.Clear();
        }
        #endregion

        internal bool IsAdCachedForID(int id)
        {
            // IDs are 1-based; an id of 0 or above the ad count throws instead of returning false.
            if (cachables == null || cachables[id - 1] == null)
                return false;
            return cachables[id - 1].IsCached;
        }

        internal Cachable GetCachableByID(int id)
        {
            if (cachables != null && cachables[id - 1] != null)
                return cachables[id - 1];
            return null;
        }



        internal void RequestCachingForID(int id)
        {
            // Only downloaded entries are queued, and duplicates are allowed; the poller drops
            // each one once it is cached.
            if (cachables != null && cachables[id - 1].IsDownloaded)
            {
                {
                    requestedIDs.Add(id);
                }
            }
        }
        #region Events
        public class Events
        {
            internal delegate void AdCachedEventHandler(int id, Cachable cachable);
            internal static event AdCachedEventHandler OnAdCached;
            internal static void AdCached(int id, Cachable cachable)
            {
                // Notifies the top-level Torlara.Events before this class's own subscribers.
                Torlara.Events.AdCached();
                if (OnAdCached != null)
                    OnAdCached(id, cachable);
            }
        }
        #endregion
    }
}
