/*
 * Keeps a list of key rows in step with the keys of one viewpoint animation held by
 * ViewPointAnimManager. SetInfo either builds the rows at once or subscribes to the manager's
 * key-loaded event and builds them when that animation's keys arrive. Insert, move and delete
 * first change the manager's key list, then move the rows the same way, renumber the affected rows
 * with ResetIndex, shift keyIdx, and notify the animation panel and OnItemChange listeners.
 * PlayAnim turns the keys from a start index into a JSON array for SnapshotAnimTools, and the drag
 * handle on each row feeds deletes and moves back into the same paths by sibling index.
 */
using System.Collections;
using UnityEngine;
using LitJson;

namespace Dranonor
{
    /// <summary>
    /// The key list of the animation being edited. SetInfo shows the keys of an animation,
    /// loading them first when needed. Each button's sibling index under itemsTrans equals its
    /// key's index in the animation, and every operation here changes both together. keyIdx is
    /// the selected key, or -1.
    /// </summary>
    public class ViewPointKeyPanel : MonoBehaviour
    {
        public static ViewPointKeyPanel Instance { get; set; }

        /// <summary>
        /// Raised after a row is created or moved, and after a delete once the removed row has
        /// gone.
        /// </summary>
        public event System.Action OnItemChange;

        public GameObject buttonPrefab;
        public Transform itemsTrans;

        /// <summary>
        /// Reset to -1 by SetInfo and shifted here by moves and deletes, so it keeps pointing at
        /// the same key.
        /// </summary>
        public int keyIdx = -1;

        ViewPointAnim vpAnim;

        void Awake()
        {
            Instance = this;
            // The prefab depends on the interface language; when none loads, CreateKeyButton falls
            // back to bare GameObjects with a ViewPointKeyButton added.
            if (buttonPrefab == null)
            {
                if (Language.language == "cn")
                {
                    buttonPrefab = Resources.Load<GameObject>("uGUI/ViewPoint/KeyButton");
                }
                else
                {
                    buttonPrefab = Resources.Load<GameObject>("uGUI/ViewPoint/KeyButton_en");
                }

                if (buttonPrefab == null)
                {
                    Debug.LogError("KeyButton prefab is null!");
                }
            }
            // A missing container is made as a child RectTransform, so rows always have a parent.
            if (itemsTrans == null)
            {
                GameObject items = new GameObject("Items");
                items.AddComponent<RectTransform>();
                items.transform.SetParent(transform, false);
                itemsTrans = items.transform;
            }
        }

        /// <summary>
        /// Shows the keys of anim. Keys not loaded yet are loaded, with their screenshots, and
        /// the list is built when they arrive.
        /// </summary>
        public void SetInfo(ViewPointAnim anim)
        {
            // Removing the handler first keeps repeated SetInfo calls from subscribing it more
            // than once; removing a handler that is not subscribed does nothing.
            ViewPointAnimManager.Instance.OnAnimKeyComplete -= OnKeysLoaded;
            vpAnim = anim;
            keyIdx = -1;

            // At 0 the keys are already in memory; at -1 a load is started here; any other value
            // only waits for the load already running.
            if (vpAnim.loadState == 0)
            {
                LoadKeyButtons();
            }
            else
            {
                // DetachChildren unparents the old rows without destroying them.
                itemsTrans.DetachChildren();
                ViewPointAnimManager.Instance.OnAnimKeyComplete += OnKeysLoaded;
                if (vpAnim.loadState == -1)
                {
                    ViewPointAnimManager.Instance.LoadAnimKey(vpAnim, true);
                }
            }
        }

        void OnKeysLoaded(ViewPointAnim anim)
        {
            // The event fires for every animation, so a load finishing for an animation shown
            // earlier is ignored.
            if (anim != vpAnim)
                return;
            ViewPointAnimManager.Instance.OnAnimKeyComplete -= OnKeysLoaded;
            LoadKeyButtons();
        }

        void LoadKeyButtons()
        {
            itemsTrans.DetachChildren();
            for (int i = 0; i < vpAnim.keys.Count; i++)
            {
                CreateKeyButton(vpAnim.keys[i], -1);
            }
            if (itemsTrans.childCount > 0)
            {
                // Passing false selects the first row without moving the camera or scene to its
                // key.
                itemsTrans.GetChild(0).GetComponent<ViewPointKeyButton>().OnApplyClick(false);
            }
        }

        /// <summary>
        /// Plays the animation from the key at idx to its end.
        /// </summary>
        public void PlayAnim(int idx)
        {
            if (vpAnim == null || idx < 0 || idx >= vpAnim.keys.Count)
                return;

            // With five keys and idx 2, keys 2, 3 and 4 are sent, in order.
            JsonData jd = new JsonData();
            for (int i = idx; i < vpAnim.keys.Count; i++)
            {
                jd.Add(vpAnim.keys[i].ToJson());
            }
            SnapshotAnimTools.Instance.Play(jd.ToJson());
        }

        /// <summary>
        /// Saves the keys of the animation. With updateImage the screenshot of vpKey is uploaded
        /// first; with updateAnim the animation list is saved as well, and a first key's
        /// screenshot becomes the animation's cover.
        /// </summary>
        public void SaveViewPointKey(ViewPointKey vpKey, bool updateImage, bool updateAnim)
        {
            if (vpAnim == null)
                return;
            // Only a key at index 0 sets the cover; a null key, or one not in the list, never
            // does.
            bool cover = vpKey != null && vpAnim.keys.IndexOf(vpKey) == 0;
            ViewPointAnimManager.Instance.SaveViewPointKey(vpAnim, vpKey, updateImage, updateAnim, cover);
            if (updateAnim && ViewPointAnimPanel.Instance != null)
            {
                ViewPointAnimPanel.Instance.ResetInfo(vpAnim);
            }
        }

        public void OnClickNew()
        {
            InsertKey(-1);
        }

        /// <summary>
        /// Adds a key of the current view right after the selected one, or at the end.
        /// </summary>
        public void OnClickInsert()
        {
            // With key 3 selected the new key goes to index 4; with nothing selected it is
            // appended.
            InsertKey(keyIdx != -1 ? keyIdx + 1 : -1);
        }

        /// <summary>
        /// The manager makes the key from the current view, inserts it at idx (-1 appends) and
        /// saves it; the row goes to the same place.
        /// </summary>
        void InsertKey(int idx)
        {
            if (vpAnim == null)
                return;
            ViewPointKey vpKey = ViewPointAnimManager.Instance.CreateViewPointKey(vpAnim, idx);
            // The position is read back from the list because -1 means append, so the index passed
            // in need not match where the key ended up.
            int pos = vpAnim.keys.IndexOf(vpKey);

            ViewPointKeyButton button = CreateKeyButton(vpKey, pos);
            // Every row from pos onwards has moved down by one, so each is renumbered.
            for (int i = pos; i < itemsTrans.childCount; i++)
            {
                itemsTrans.GetChild(i).GetComponent<ViewPointKeyButton>().ResetIndex();
            }
            button.OnApplyClick(false);
        }

        public void OnClickUp()
        {
            MoveKeyButtonPosition(keyIdx, keyIdx - 1);
        }

        public void OnClickDown()
        {
            MoveKeyButtonPosition(keyIdx, keyIdx + 1);
        }

        public void OnClickDelete()
        {
            DeleteViewPointKeyButton(keyIdx);
        }

        public void DeleteViewPointKeyButton(int idx)
        {
            if (vpAnim == null)
                return;
            // The row goes only if the manager actually removed the key, so an index outside the
            // list changes nothing.
            if (ViewPointAnimManager.Instance.DeleteViewPointKey(vpAnim, idx))
            {
                StartCoroutine(_DeleteViewPointKeyButton(idx));
            }
        }

        /// <summary>
        /// The destroyed row stays a child until the end of the frame, so the renumbering waits.
        /// </summary>
        IEnumerator _DeleteViewPointKeyButton(int idx)
        {
            if (idx >= 0 && idx < itemsTrans.childCount)
            {
                Destroy(itemsTrans.GetChild(idx).gameObject);
                yield return new WaitForEndOfFrame();
                for (int i = idx; i < itemsTrans.childCount; i++)
                {
                    itemsTrans.GetChild(i).GetComponent<ViewPointKeyButton>().ResetIndex();
                }
                // Deleting index 1 while key 3 is selected leaves keyIdx at 2; deleting the
                // selected key clears the selection.
                if (idx == keyIdx)
                {
                    keyIdx = -1;
                }
                else if (keyIdx > idx)
                {
                    keyIdx--;
                }
                if (ViewPointAnimPanel.Instance != null)
                {
                    ViewPointAnimPanel.Instance.ResetInfo(vpAnim);
                }
                if (OnItemChange != null)
                {
                    OnItemChange();
                }
            }
        }

        ViewPointKeyButton CreateKeyButton(ViewPointKey vpKey, int idx)
        {
            GameObject buttonGO = buttonPrefab != null ? (GameObject)Instantiate(buttonPrefab) : new GameObject("KeyButton");
            if (buttonGO.GetComponent<RectTransform>() == null)
                buttonGO.AddComponent<RectTransform>();
            buttonGO.transform.SetParent(itemsTrans, false);
            // An index of -1 or past the end leaves the row last, where SetParent put it.
            if (idx >= 0 && idx < itemsTrans.childCount)
            {
                buttonGO.transform.SetSiblingIndex(idx);
            }

            ViewPointKeyButton keyButton = buttonGO.GetComponent<ViewPointKeyButton>();
            if (keyButton == null)
            {
                keyButton = buttonGO.AddComponent<ViewPointKeyButton>();
            }
            keyButton.SetViewPointKey(vpKey);
            keyButton.ResetIndex();

            // The drag handle is optional; its handlers are attached once per created row.
            Transform dragArea = buttonGO.transform.Find("DragArea");
            if (dragArea != null)
            {
                DragMe dg = dragArea.GetComponent<DragMe>();
                if (dg == null)
                {
                    dg = dragArea.gameObject.AddComponent<DragMe>();
                }
                dg.OnDelete += OnDeleteButton;
                dg.OnMovePos += OnChangeButtonPos;
            }
            if (OnItemChange != null)
            {
                OnItemChange();
            }
            return keyButton;
        }

        void MoveKeyButtonPosition(int srcPos, int destPos)
        {
            if (vpAnim == null)
                return;
            if (srcPos < 0 || srcPos >= itemsTrans.childCount)
                return;
            if (destPos < 0 || destPos >= itemsTrans.childCount)
                return;
            if (srcPos == destPos)
                return;

            // The manager's order changes first, then the row is moved to the same place so
            // sibling index and key index still match.
            ViewPointAnimManager.Instance.ChangeKeyPos(vpAnim, srcPos, destPos);
            itemsTrans.GetChild(srcPos).SetSiblingIndex(destPos);
            int minPos = Mathf.Min(srcPos, destPos);
            int maxPos = Mathf.Max(srcPos, destPos);
            // Only rows between the two positions change place; moving 1 to 3 renumbers rows 1, 2
            // and 3.
            for (int i = minPos; i <= maxPos; i++)
            {
                itemsTrans.GetChild(i).GetComponent<ViewPointKeyButton>().ResetIndex();
            }
            // In that move, a selected key 1 becomes 3 and a selected key 2 becomes 1, while keys
            // outside 1 to 3 keep their index.
            if (keyIdx == srcPos)
            {
                keyIdx = destPos;
            }
            else if (keyIdx >= minPos && keyIdx <= maxPos)
            {
                keyIdx += srcPos > destPos ? 1 : -1;
            }
            if (ViewPointAnimPanel.Instance != null)
            {
                ViewPointAnimPanel.Instance.ResetInfo(vpAnim);
            }
            if (OnItemChange != null)
            {
                OnItemChange();
            }
        }

        /// <summary>
        /// The row's sibling index at the time of the drag is its key's index, so it is read now
        /// rather than stored.
        /// </summary>
        void OnDeleteButton(GameObject obj)
        {
            DeleteViewPointKeyButton(obj.transform.GetSiblingIndex());
        }

        /// <summary>
        /// The bounds checks in MoveKeyButtonPosition ignore a drop outside the list or onto the
        /// row's own place.
        /// </summary>
        void OnChangeButtonPos(GameObject obj, int pos)
        {
            MoveKeyButtonPosition(obj.transform.GetSiblingIndex(), pos);
        }
    }
}
