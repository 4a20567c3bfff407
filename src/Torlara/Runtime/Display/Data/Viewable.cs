/*
 * A texture tagged with a campaign ID and the seconds it has been visible in total. Viewables with
 * the same ID count as the same item: Add merges two into a new one with the durations summed,
 * while Equals also requires equal durations. The constructor without an ID tags the developer's
 * own texture with a fixed ID, which IsDefault checks.
 */
using UnityEngine;

namespace Torlara.Runtime.Display.Data
{
    internal class Viewable
    {
        string id;
        float duration;
        Texture2D texture;

        const string DEFAULT_ID = "devAssignedTexture";

        internal Viewable(Texture2D texture) : this(DEFAULT_ID, texture)
        {
        }

        internal Viewable(string campaignID, Texture2D texture)
        {
            this.id = campaignID;
            this.texture = texture;
            duration = 0;
        }

        internal Viewable Add(Viewable other)
        {
            // Returns null for different IDs; for the same ID, durations 2.0 and 1.5 give a new
            // Viewable with 3.5 and this one's texture.
            if(AreSimilar(other))
            {
                Viewable ret = new Viewable(id, texture);
                ret.IncrementDuration(Duration);
                ret.IncrementDuration(other.Duration);
                return ret;
            }
            return null;
        }

        internal bool AreSimilar(Viewable other)
        {
            return other.id == id;
        }
        internal bool Equals(Viewable other)
        {
            // Compares float durations exactly, so values built from different sums of ticks can
            // differ.
            return AreSimilar(other) && other.Duration == duration;
        }
        internal string ToString()
        {
            return id + " " + duration;
        }
        internal void IncrementDuration(float deltaDuration)
        {
            duration += deltaDuration;
        }
        #region Getters
        internal bool IsDefault
        {
            get
            {
                return id == DEFAULT_ID;
            }
        }
        internal string ID
        {
            get
            {
                return id;
            }
        }
        internal float Duration
        {
            get
            {
                return duration;
            }
        }
        internal Texture2D Texture
        {
            get
            {
                return texture;
            }
        }
        #endregion

    }
}
