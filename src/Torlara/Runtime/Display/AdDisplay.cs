/*
 * A MonoBehaviour that shows a cached ad texture on its renderer and measures how long each
 * texture is on screen. On enable it stores the renderer's original texture as the default
 * viewable. It then shows the ad for its ID if the SDK already has one cached; otherwise it shows
 * the default and waits for Cache.Events.OnAdCached. A 10 Hz polling enumerator adds visible time
 * to the current viewable and, for ads, passes that time to SDK.ConsumeCampaignBuffer.
 * Deactivating publishes the collected ViewableSet through Events.AdDisplayDeactivated and
 * discards it, and Activate builds a new set.
 */
using Torlara.Domain.Ads;
using Torlara.Runtime.Caching;
using Torlara.Runtime.Display.Data;
using Torlara.Utils;
using System.Collections;
using UnityEngine;
namespace Torlara.Runtime.Display
{
    public class AdDisplay : MonoBehaviour
    {
        private int id = 1;//To be Assigned by the SDK
        /// <summary>
        /// Starts true so the first Activate runs; Activate and DeActivate both return early when
        /// already in that state, so repeated lifecycle events do nothing.
        /// </summary>
        private bool isDeactivated = true;
        private bool visibleOnlyOnAdLoad = false;
        private Texture2D _defaultTexture;
        private Renderer _renderer;
        private string _gameObjectName;

        ViewableSet viewableSet;
        Task updaterTask;
        #region Lifecycle
        private void SubscribeToLifecycleEvents()
        {
            LifecycleHelper.Events.OnLifecyclePaused += HandleOnLifecyclePaused;
            LifecycleHelper.Events.OnLifecycleResumed += HandleOnLifecycleResumed;
            LifecycleHelper.Events.OnLifecycleQuit += HandleOnLifecycleQuit;
        }
        private void UnsubscribeToLifecycleEvents()
        {
            LifecycleHelper.Events.OnLifecyclePaused -= HandleOnLifecyclePaused;
            LifecycleHelper.Events.OnLifecycleResumed -= HandleOnLifecycleResumed;
            LifecycleHelper.Events.OnLifecycleQuit -= HandleOnLifecycleQuit;
        }
        void OnEnable()
        {
            Init();
        }
        private void Init()
        {
            SaveConfig();
            SubscribeToLifecycleEvents();
            Activate();

        }
        void SaveConfig()
        {
            _renderer = this.GetComponent<Renderer>();
            _gameObjectName = this.gameObject.name;
            // Captured only on the first enable; later the material may hold an ad texture, which
            // must not become the default.
            if (_defaultTexture == null) _defaultTexture = _renderer.material.mainTexture as Texture2D;
        }
        void Activate()
        {
            if (!isDeactivated)
                return;
            
           isDeactivated = false;
            viewableSet = new ViewableSet();
            // Included first so it sits at index 0, which ChangeToDefaultViewable depends on.
            viewableSet.Include(new Viewable(_defaultTexture));
            viewableSet.ChangeToDefaultViewable();
            Cachable cachable = SDK.GetCachableForID(id);
            if (cachable != null)
            {
                SetAd(cachable.AdTexture, cachable.CampaignID);
            }
            else
            {
                Fallback();
                // The handler checks the ID and unsubscribes after its first match.
                Cache.Events.OnAdCached += HandleOnAdCached;
                SDK.RequestCachingForID(id);
            }
          
            StartUpdater();
        }
        void HandleOnAdCached(int id, Cachable cachable)
        {
            // The event is static and shared by every display, so each one reacts only to its own
            // id.
            if (id == this.id)
            {
                Cache.Events.OnAdCached -= HandleOnAdCached;
                SetAd(cachable.AdTexture, cachable.CampaignID);
            }
        }

        void SetAd(Texture2D texture, string adName)
        {
            Viewable currentViewableAd = new Viewable(adName, texture);
            viewableSet.Include(currentViewableAd);
            viewableSet.SetAsCurrentViewership(currentViewableAd);
            UpdateTextureFromCurrentViewership();
            Enable();
            // When the campaign is used up, HandleOnCampaignFullyConsumed runs a full DeActivate
            // and Activate cycle.
            SDK.Events.OnCampaignFullyConsumed += HandleOnCampaignFullyConsumed;
        }
        void Fallback()
        {
            viewableSet.ChangeToDefaultViewable();
            UpdateTextureFromCurrentViewership();
            // With visibleOnlyOnAdLoad set, the renderer stays hidden until an ad arrives.
            if (visibleOnlyOnAdLoad)
                Disable();
            else
                Enable();
        }
       
        void UpdateTextureFromCurrentViewership()
        {
            _renderer.material.mainTexture = viewableSet.GetCurrentViewership().Texture;
        }

        void StartUpdater()
        {
            if (updaterTask != null && updaterTask.Running)
                return;
            updaterTask = new Task(Updater(UpdaterFreqInHz));
            updaterTask.Start();
        }
        void StopUpdater()
        {
            if (updaterTask != null && updaterTask.Running)
            {
                updaterTask.Stop();
                updaterTask = null;
            }
        }
        const float UpdaterFreqInHz = 10.0f;

        IEnumerator Updater(float updaterFrequency)
        {
            // 10 Hz credits 0.1 s per tick while visible, so about 3 s on screen adds about 3.0 to
            // the duration.
            float updaterDuration = 1.0f / updaterFrequency;
            while (true)
            {
                // Only time while the renderer is visible to a camera counts; the default texture
                // gets duration but does not use up the campaign buffer.
                if(_renderer!= null && _renderer.isVisible)
                {
                    viewableSet.GetCurrentViewership().IncrementDuration(updaterDuration);
                    if (!viewableSet.GetCurrentViewership().IsDefault)
                        SDK.ConsumeCampaignBuffer(updaterDuration);
                }

                yield return new WaitForSeconds(updaterDuration);
            }
        }
        void OnDisable()
        {
            UnsubscribeToLifecycleEvents();
            DeActivate();

        }
        void HandleOnLifecyclePaused()
        {
            DeActivate();

        }
        void HandleOnLifecycleResumed()
        {
            Activate();
        }
        void HandleOnLifecycleQuit()
        {
            UnsubscribeToLifecycleEvents();
            DeActivate();
        }
        /// <summary>
        /// Publishes the current viewing data and starts over with a new set, taking whatever the
        /// SDK now returns for this ID.
        /// </summary>
        void HandleOnCampaignFullyConsumed()
        {
            DeActivate();
            Activate();
        }
        void DeActivate()
        {
            if (isDeactivated)
                return;
            isDeactivated = true;
            Cache.Events.OnAdCached -= HandleOnAdCached;
            SDK.Events.OnCampaignFullyConsumed -= HandleOnCampaignFullyConsumed;
            // Raised before viewableSet is cleared, so subscribers get the set with its durations.
            Events.AdDisplayDeactivated(id, viewableSet);
            viewableSet = null;
            
            StopUpdater();
            
        }
        #endregion

        #region Accessors
        public void Disable()
        {
            _renderer.enabled = false;
        }
        public void Enable()
        {
            _renderer.enabled = true;
        }
        public bool VisibleOnlyOnAdLoad { get { return visibleOnlyOnAdLoad; } set { visibleOnlyOnAdLoad = value; } }
        #endregion

        #region Internal
        internal int Index
        {
            get
            {
                // Converts the 1-based id to a 0-based index, e.g. id 1 gives 0.
                return this.id - 1;
            }
        }

        internal class Events
        {
            internal delegate void AdDisplayDeactivatedHandler(int id, ViewableSet set);
            /// <summary>
            /// A plain static delegate field; AdDisplayDeactivated invokes it only when it is set.
            /// </summary>
            internal static AdDisplayDeactivatedHandler OnAdDisplayDeactivatedEvent;
            internal static void AdDisplayDeactivated(int id, ViewableSet set)
            {
                if (OnAdDisplayDeactivatedEvent != null)
                    OnAdDisplayDeactivatedEvent(id, set);
            }
        }
        #endregion
    }
}
