/*
 * Keeps a list of viewpoint buttons under itemsTrans in step with the viewpoint list held by
 * ViewPointManager, so that child index i of itemsTrans matches viewpoint i. Each edit (new,
 * insert, delete, move up or down, drag) first changes the manager's list and then the buttons. It
 * then re-runs ResetIndex on every button whose position shifted, corrects curIdx and raises
 * OnItemChange. Buttons created here route their DragArea's delete and move events back into the
 * same delete and move paths. Start asks the manager to load its list and rebuilds the buttons
 * when the manager calls back.
 */
using UnityEngine;
using System.Collections;
using System;
using UnityEngine.EventSystems;

namespace Dranonor
{
    public class ViewPointPanel : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; other components, such as ViewPointPreviewPanel, reach the panel through
        /// it.
        /// </summary>
        public static ViewPointPanel Instance { get; set; }
        public GameObject buttonPrefab;
        public Transform itemsTrans;
        /// <summary>
        /// Index of the current item in both the manager's list and itemsTrans, or -1 when there is
        /// none; deletes and moves keep it pointing at the same item.
        /// </summary>
        public int curIdx = -1;
        /// <summary>
        /// Raised after each button creation, successful delete or accepted move;
        /// ViewPointPreviewPanel rebuilds its buttons on it.
        /// </summary>
        public event Action OnItemChange;

        void Awake()
        {
            Instance = this;

            // An inspector value wins; otherwise the prefab is picked by Language.language, and
            // any language other than "cn" or "en" leaves it null and logs an error.
            if (buttonPrefab == null)
            {
                if (Language.language == "cn")
                {
                    buttonPrefab = Resources.Load<GameObject>("uGUI/ViewPoint/ViewButton");
                }
                else if (Language.language == "en")
                {
                    buttonPrefab = Resources.Load<GameObject>("uGUI/ViewPoint/ViewButton_en");
                }

                if (buttonPrefab == null)
                {
                    Debug.LogError("ViewButton prefab is null!");
                }
            }
        }

        void Start()
        {
            // LoadViewPointButton is passed as the callback that runs once the manager has loaded
            // its list.
            ViewPointManager.Instance.LoadAllViewPoint(LoadViewPointButton);
        }

        public void OnClickNew()
        {
            // Position -1 appends to both the manager's list and itemsTrans, since
            // CreateViewPointButton leaves an out-of-range position at the end.
            ViewPoint vp = ViewPointManager.Instance.CreateViewPoint(-1);
            ViewPointButton vpBtn = CreateViewPointButton(vp, -1);
            vpBtn.OnApplyClick(false);
        }

        public void OnClickInsert()
        {
            // Insert goes right after the current item; with no current item it appends like
            // OnClickNew. Example: curIdx 2 gives position 3, and the buttons from 3 onward
            // re-read their index after the new one pushes them back.
            int position = curIdx;
            if (curIdx != -1)
                position++;
            ViewPoint vp = ViewPointManager.Instance.CreateViewPoint(position);
            ViewPointButton vpBtn = CreateViewPointButton(vp, position);

            if (curIdx != -1)
            {
                for (int i = position; i < itemsTrans.childCount; i++)
                {
                    itemsTrans.GetChild(i).GetComponent<ViewPointButton>().ResetIndex();
                }
            }
            vpBtn.OnApplyClick(false);
        }

        public void OnClickDelete()
        {
            int position = curIdx;
            // The coroutine skips an index outside the children, such as -1 when nothing is
            // current.
            DeleteViewPointButton(position);
        }

        public void OnClickUp()
        {
            int position = curIdx;
            // MoveViewPointButtonPosition rejects a destination outside the children, so Up on the
            // first item and Down on the last do nothing.
            MoveViewPointButtonPosition(position, position - 1);
        }

        public void OnClickDown()
        {
            int position = curIdx;
            MoveViewPointButtonPosition(position, position + 1);
        }

        public void DeleteViewPointButton(int idx)
        {
            // Buttons change only if the manager accepted the delete, which keeps the two lists
            // the same length.
            if (!ViewPointManager.Instance.DeleteViewPoint(idx))
                return;
            StartCoroutine(_DeleteViewPointButton(idx));
        }

        IEnumerator _DeleteViewPointButton(int idx)
        {
            if (idx >= 0 && idx < itemsTrans.childCount)
            {
                // Unity destroys the object only later in the frame, so until then it still counts
                // in childCount and holds its sibling index; the wait lets the loop below see the
                // shortened list.
                DestroyObject(itemsTrans.GetChild(idx).gameObject);

                // 等待物体释放
                yield return new WaitForEndOfFrame();

                // 调整索引
                for (int i = idx; i < itemsTrans.childCount; i++)
                {
                    itemsTrans.GetChild(i).GetComponent<ViewPointButton>().ResetIndex();
                }
                // 调整当前编辑对象
                if (idx == curIdx)
                {
                    // Example: deleting index 1 with curIdx 3 moves curIdx to 2, because the
                    // current item slid down one place; deleting the current item itself clears
                    // the selection.
                    curIdx = -1;
                }
                else if (curIdx > idx)
                {
                    curIdx--;
                }

                if (OnItemChange != null)
                {
                    OnItemChange();
                }
            }
        }

        ViewPointButton CreateViewPointButton(ViewPoint vp, int pos)
        {
            GameObject vpBtnObj = GameObject.Instantiate(buttonPrefab);
            // Parenting first makes childCount include the new button; a pos outside
            // 0..childCount-1, such as -1, leaves it last.
            vpBtnObj.transform.SetParent(itemsTrans);
            if (pos >= 0 && pos < itemsTrans.childCount)
            {
                vpBtnObj.transform.SetSiblingIndex(pos);
            }

            ViewPointButton vpBtn = vpBtnObj.GetComponent<ViewPointButton>();
            if (vpBtn == null)
            {
                vpBtn = vpBtnObj.AddComponent<ViewPointButton>();
            }
            vpBtn.SetViewPoint(vp);
            // ResetIndex runs after the sibling index is final, so the button reads its real
            // position.
            vpBtn.ResetIndex();

            // 添加拖拽脚本
            DragMe dragMe = vpBtnObj.transform.FindChild("DragArea").GetComponent<DragMe>();
            if (dragMe == null)
            {
                dragMe = vpBtnObj.transform.FindChild("DragArea").gameObject.AddComponent<DragMe>();
            }

            dragMe.OnDelete += OnDeleteButton;
            dragMe.OnMovePos += OnChangeButtonPos;

            if (OnItemChange != null)
            {
                OnItemChange();
            }

            return vpBtn;
        }

        void MoveViewPointButtonPosition(int srcPos, int destPos)
        {
            // 判断参数
            if (srcPos < 0 || srcPos >= itemsTrans.childCount)
            {
                // Both positions must be existing children and must differ; otherwise nothing
                // changes, not even the manager's list.
                return;
            }
            if (destPos < 0 || destPos >= itemsTrans.childCount)
            {
                return;
            }
            if (srcPos == destPos)
            {
                return;
            }

            // 更改 ViewPointManager 列表
            ViewPointManager.Instance.ChangePos(srcPos, destPos);
            // 更改 Button 对象
            itemsTrans.GetChild(srcPos).SetSiblingIndex(destPos);

            // 调整索引
            int minIdx = Mathf.Min(srcPos, destPos);
            // Only children between the two positions change index, so only those re-read it.
            int maxIdx = Mathf.Max(srcPos, destPos);
            for (int i = minIdx; i <= maxIdx; i++)
            {
                itemsTrans.GetChild(i).GetComponent<ViewPointButton>().ResetIndex();
            }

            // 调整当前编辑对象
            if (curIdx == srcPos)
            {
                // The moved item stays current; an item between the ends shifts one step toward
                // the source. Example: moving 1 to 3 with curIdx 2 gives curIdx 1, and moving 3 to
                // 1 with curIdx 2 gives 3.
                curIdx = destPos;
            }
            else if (curIdx >= minIdx && curIdx <= maxIdx)
            {
                if (srcPos > destPos)
                {
                    curIdx++;
                }
                else if (srcPos < destPos)
                {
                    curIdx--;
                }
            }

            if (OnItemChange != null)
            {
                OnItemChange();
            }
        }

        void OnDeleteButton(GameObject obj)
        {
            // The sibling index is read when the event fires, so it already reflects earlier moves
            // and deletes.
            int idx = obj.transform.GetSiblingIndex();
            DeleteViewPointButton(idx);
        }

        void OnChangeButtonPos(GameObject obj, int pos)
        {
            int objIdx = obj.transform.GetSiblingIndex();
            MoveViewPointButtonPosition(objIdx, pos);
        }

        public void LoadViewPointButton()
        {
            // DetachChildren empties itemsTrans at once, so the rebuilt buttons line up with
            // viewList starting from index zero.
            itemsTrans.DetachChildren();
            for (int i = 0; i < ViewPointManager.Instance.viewList.Count; i++)
            {
                ViewPoint vp = ViewPointManager.Instance.viewList[i];
                CreateViewPointButton(vp, -1);
            }

            if(itemsTrans.childCount > 0)
            {
                // After a load, the first viewpoint, if there is one, is applied as the current
                // item.
                itemsTrans.GetChild(0).GetComponent<ViewPointButton>().OnApplyClick(false);
            }
        }

    }
}
