/*
 * Tracks one ad image through caching: created, downloaded to a local path, being loaded, and
 * loaded into a texture. Cache moves it between states with the On methods and reads the Is
 * properties to decide what to load next. The texture is set only by OnCached.
 */
namespace Torlara.Runtime.Caching
{
    using UnityEngine;
    using Domain.Ads;
    using Utils;
    internal class Cachable
    {
        Texture2D adTexture;
        string localPath;
        /// <summary>
        /// Holds whatever Cache passes in, which is the campaign's Message.
        /// </summary>
        string campaignID;
        State state;

        internal Cachable(string localPath, string campaignID)
        {
            this.state = State.Created;
            this.localPath = localPath;
            this.campaignID = campaignID;
            this.adTexture = null;
        }

        internal void OnDownloaded()
        {
            state = State.Downloaded;
        }
        
        internal void OnCaching()
        {
            this.state = State.Caching;
        }

        internal void OnCached(Texture2D t)
        {
            adTexture = t;
            state = State.Cached;
        }

        internal string LocalPath
        {
            get
            {
                return "file:///" + localPath;
            }
        }
        internal Texture2D AdTexture
        {
            get
            {
                return adTexture;
            }
        }
        internal string CampaignID
        {
            get
            {
                return campaignID;
            }
        }
        internal bool IsDownloaded
        {
            get
            {
                // True only in Downloaded; an entry returns there when a load from disk fails.
                return state == State.Downloaded;
            }
        }
        internal bool IsCached
        {
            get
            {
                return state == State.Cached;
            }
        }
        internal bool IsCaching
        {
            get
            {
                return state == State.Caching;
            }
        }
        private enum State
        {
            Created, Downloading, Downloaded, Caching, Cached
        }
    }
}
