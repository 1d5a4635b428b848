/*
 * Tracks which shop items, by string id, are unlocked and which one is active. An item can be
 * activated only after it is unlocked, and repeat unlocks or activations change nothing. Unlock
 * and Activate only change memory and call no save. ToJSON omits empty state, so there is no
 * "active_element" key when nothing is active and no "unlocked_elements" key when nothing is
 * unlocked.
 */
using PeldeLix.Libs.JSON;
using PeldeLix.Module.Cache;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PeldeLix.Module.SaveModule
{
    public class ShopModule:SaveModule
    {
        private string activeElement;
        /// <summary>
        /// Created by Reset, which the base constructor calls, so the list exists from construction
        /// on.
        /// </summary>
        private List<string> unlockedElements;

        public ShopModule() : base(-1, TIME_UNIT.Milliseconds, false)
        {
        }

        public string Activated
        {
            get
            {
                return activeElement;
            }
        }

        public bool IsActive(string id)
        {
            // Null means no item is active, so no id matches.
            if(activeElement == null)
            {
                return false;
            }
            return activeElement.Equals(id);
        }

        public bool IsUnlocked(string id)
        {
            if (unlockedElements == null || unlockedElements.Count == 0)
            {
                return false;
            }
            return unlockedElements.Contains(id);
        }

        /// <summary>
        /// Each id is kept once; a duplicate unlock returns early.
        /// </summary>
        public void Unlock(string id)
        {
            if (unlockedElements.Contains(id))
            {
                return;
            }

            unlockedElements.Add(id);
        }

        /// <summary>
        /// Example: Activate("red") before Unlock("red") leaves Activated unchanged.
        /// </summary>
        public void Activate(string id)
        {
            if (!unlockedElements.Contains(id))
            {
                return;
            }

            activeElement = id;
        }

        public override void Reset()
        {
            base.Reset();
            activeElement = null;
            unlockedElements = new List<string>();
        }

        /// <summary>
        /// Appends to the existing list, so the old ids are cleared only when Reset runs first, as
        /// Restore does.
        /// </summary>
        public override void Init(JSONObject json)
        {
            activeElement = json["active_element"].AsString;
            JSONArray unlockedArray = json["unlocked_elements"].AsArray;
            foreach(JSONNode str in unlockedArray.Children)
            {
                unlockedElements.Add(str.AsString);
            }
        }

        public override JSONObject ToJSON()
        {
            JSONObject json = new JSONObject();
            if(activeElement != null)
            {
                json.Add("active_element", activeElement);
            }

            if (unlockedElements != null && unlockedElements.Count > 0)
            {
                JSONArray unlocked = new JSONArray();
                foreach (string id in unlockedElements)
                {
                    unlocked.Add(id);
                }
                json.Add("unlocked_elements", unlocked);
            }

            return json;
        }
    }
}
