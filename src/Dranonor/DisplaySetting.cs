using System.Collections.Generic;

namespace Dranonor
{
    /// <summary>
    /// Per-object display flags saved with the scene: hidden ids, pickable ids and frozen mesh
    /// paths. The sets only record the flags; ApplyHidden and ApplyPickable push them onto the
    /// objects that exist.
    /// </summary>
    public class DisplaySetting
    {
        protected HashSet<string> hiddenList = new HashSet<string>();
        protected HashSet<string> pickableList = new HashSet<string>();
        protected HashSet<string> freezenList = new HashSet<string>();

        public DisplaySetting()
        {
        }

        public HashSet<string> HiddenList
        {
            get { return hiddenList; }
        }

        public HashSet<string> PickableList
        {
            get { return pickableList; }
        }

        public HashSet<string> FreezenList
        {
            get { return freezenList; }
        }

        public void SetHidden(string id, bool hidden)
        {
            SetFlag(hiddenList, id, hidden);
        }

        public bool GetHidden(string id)
        {
            return id != null && hiddenList.Contains(id);
        }

        public void SetPickable(string id, bool pickable)
        {
            SetFlag(pickableList, id, pickable);
        }

        public bool GetPickable(string id)
        {
            return id != null && pickableList.Contains(id);
        }

        public void SetFreezen(string path, bool freezen)
        {
            SetFlag(freezenList, path, freezen);
        }

        private static void SetFlag(HashSet<string> set, string key, bool on)
        {
            if (key == null)
            {
                return;
            }
            if (on)
            {
                set.Add(key);
            }
            else
            {
                set.Remove(key);
            }
        }

        /// <summary>
        /// Hides every listed object that exists. Ids with no object are kept, since the object
        /// may be built later.
        /// </summary>
        public virtual void ApplyHidden()
        {
            foreach (string id in hiddenList)
            {
                BaseObject obj = ObjectManager.Instance.FindObject(id);
                if (obj != null)
                {
                    obj.Show(false);
                }
            }
        }

        /// <summary>
        /// Makes every listed object that exists pickable.
        /// </summary>
        public virtual void ApplyPickable()
        {
            foreach (string id in pickableList)
            {
                BaseObject obj = ObjectManager.Instance.FindObject(id);
                if (obj != null)
                {
                    obj.PickEnabled = true;
                }
            }
        }
    }
}
