namespace Torlara.Runtime.Display.Data
{
    using System.Collections.Generic;
    using Utils;
    using UnityEngine;
    using Domain.Ads;
    /// <summary>
    /// An ordered list of Viewables, one per ID, plus a head index that marks the one being shown.
    /// Include merges a viewable into an existing entry with the same ID, summing durations, or
    /// appends it. AdDisplay includes the default texture first, so index 0 is the default and
    /// ChangeToDefaultViewable only sets head to 0. Add combines two sets into a new one by
    /// including every entry of both.
    /// </summary>
    internal class ViewableSet
    {
        List<Viewable> viewables;
        int head;

        internal ViewableSet()
        {
            viewables = new List<Viewable>();
            // Stays -1 until ChangeToDefaultViewable or SetAsCurrentViewership runs;
            // GetCurrentViewership throws before then.
            head = -1;
        }
        internal void Include(Viewable aViewable)
        {
            int index = IndexOf(aViewable);
            if (index < 0)
            {
                viewables.Add(aViewable);
            }
            else if (index >= 0)
            {
                // Replaces the entry with a merged copy, so references to the old object elsewhere
                // no longer match the list; e.g. A at 2.0 plus A at 0 stores a new A at 2.0.
                viewables[index] = viewables[index].Add(aViewable);
            }
        }

        private int IndexOf(Viewable aViewership)
        {
            // Returns -1 when the ID is absent and -2 for an empty list; callers treat any
            // negative value as absent.
            if (viewables.Count > 0)
            {
                for (int i = 0; i < viewables.Count; i++)
                {
                    if (viewables[i].AreSimilar(aViewership))
                        return i;
                }
                return -1; //Index not found
            }
            else
                return -2; //First item
        }
        internal void SetAsCurrentViewership(Viewable aViewable)
        {
            if (viewables == null || viewables.Count == 0)
                return;
            int viewableIndex = IndexOf(aViewable);
            // An unknown viewable leaves head unchanged.
            if (viewableIndex >= 0)
                this.head = viewableIndex;
        }

        internal void ChangeToDefaultViewable()
        {
            head = 0;
        }
        internal Viewable GetCurrentViewership()
        {
            return viewables[head];
        }
        internal Viewable[] GetAllViewables()
        {
            return viewables.ToArray();
        }
        internal int GetViewshipCount()
        {
            return GetAllViewables().Length;
        }
        internal ViewableSet Add(ViewableSet other)
        {
            ViewableSet newSet = new ViewableSet();
            Viewable[] theseViewables = this.GetAllViewables();
            Viewable[] otherViewables = other.GetAllViewables();
            // Includes the other set first: this [d, A] with other [d, B] gives [d, B, A], with
            // the two d durations summed.
            for (int ii = 0; ii < otherViewables.Length; ii++)
            {
                newSet.Include(otherViewables[ii]);
            }
            for (int ii = 0; ii < theseViewables.Length; ii++)
            {
                newSet.Include(theseViewables[ii]);
            }
            return newSet;
        }

        internal string ToString()
        {
            string ret = "";
            foreach (Viewable viewable in viewables)
            {
                ret += viewable.ID + ">" + viewable.Duration + ",";
            }
            // Example result: "x>1.5,y>0.3".
            if (ret.Length > 0) ret = ret.Substring(0, ret.Length - 1); //Remove the last comma
            return ret;

        }
    }
}
