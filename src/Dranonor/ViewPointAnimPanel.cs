/*
 * Shows one button per anim in ViewPointAnimManager.animList under itemsTrans, in the same order,
 * so a button's sibling index equals its list index. Each action changes the manager first and
 * then mirrors the change in the buttons. It renumbers the buttons whose position moved, keeps
 * animIdx on the selected anim and raises OnItemChange. Start builds the buttons at once if the
 * manager has loaded, or waits for OnLoadCompelete.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using LitJson;
using System;

namespace Dranonor {
    public class ViewPointAnimPanel : MonoBehaviour {
        public static ViewPointAnimPanel Instance { get; set; }

        public event System.Action OnItemChange;

        public GameObject buttonPrefab;
        public Transform itemsTrans;

        /// <summary>
        /// Index of the selected anim, -1 when none. The move and delete code below shifts it so it
        /// keeps pointing at the same anim.
        /// </summary>
        public int animIdx = -1;

        /// <summary>
        /// Finds the button bound to this exact anim object, by reference comparison, and refreshes
        /// only the first match.
        /// </summary>
        public void ResetInfo(ViewPointAnim vpAnim) {
            for(int i = 0; i < itemsTrans.childCount; ++i) {
                ViewPointAnimButton tButton = itemsTrans.GetChild(i).GetComponent<ViewPointAnimButton>();
                if(tButton.GetViewPointAnim() == vpAnim) {
                    tButton.ResetInfo();
                    break;
                }
            }
        }

        // Use this for initialization
        void Awake() {
            Instance = this;
            // A prefab assigned in the Inspector wins. Otherwise the language picks which resource
            // is loaded.
            if (buttonPrefab == null) {
                if(Language.language == "cn") {
                    buttonPrefab = Resources.Load<GameObject>("uGUI/ViewPoint/FilmButton");
                } else {
                    buttonPrefab = Resources.Load<GameObject>("uGUI/ViewPoint/FilmButton_en");
                }
                
                if (buttonPrefab == null) {
                    Debug.LogError(@"FilmButton prefab is null!");
                }
            }
        }

        void Start() {
            // Handles all three manager load states: the buttons are built now when loaded, a load
            // is started when none has begun, and when one is in flight the panel only subscribes.
            if(ViewPointAnimManager.Instance.loadState == 0) {
                LoadViewPointAnimButton();
            } else if(ViewPointAnimManager.Instance.loadState == -1) {
                // Subscribing before starting the load means even a reply that arrives quickly
                // still reaches this panel.
                ViewPointAnimManager.Instance.OnLoadCompelete += OnLoadViewPointAnimButton;
                ViewPointAnimManager.Instance.LoadAnims();
            } else if (ViewPointAnimManager.Instance.loadState == 1) {
                ViewPointAnimManager.Instance.OnLoadCompelete += OnLoadViewPointAnimButton;
            }
        }
       
        public void OnClickNew() {
            ViewPointAnim vpAnim = ViewPointAnimManager.Instance.CreateViewPointAnim(-1);
            ViewPointAnimButton newButton = CreateViewPointAnimButton(vpAnim, -1);
            newButton.OnApplyClick(false);
        }

        /// <summary>
        /// Inserts after the selected anim, or appends when nothing is selected. With animIdx 2 the
        /// new anim goes to index 3, and buttons from 3 onward are renumbered.
        /// </summary>
        public void OnClickInsert() {
            int idx = animIdx;
            if (animIdx != -1) {
                idx++;
            }
            ViewPointAnim vpAnim = ViewPointAnimManager.Instance.CreateViewPointAnim(idx);
            ViewPointAnimButton newButton = CreateViewPointAnimButton(vpAnim, idx);
            if(animIdx != -1) {
                for(int i = idx; i < itemsTrans.childCount; ++i) {
                    itemsTrans.GetChild(i).GetComponent<ViewPointAnimButton>().ResetIndex();
                }
            }
            newButton.OnApplyClick(false);
        }

        public void OnClickRename() {
            int idx = animIdx;
            if (idx >= 0 && idx < itemsTrans.childCount) {
                ViewPointAnimButton button = itemsTrans.GetChild(idx).GetComponent<ViewPointAnimButton>();
                button.StartEditName();
            }     
        }

        public void OnClickEdit() {
            int idx = animIdx;
            if (idx >= 0 && idx < itemsTrans.childCount) {
                ViewPointAnimButton button = itemsTrans.GetChild(idx).GetComponent<ViewPointAnimButton>();
                button.EditAnim();
            }
        }

        public void OnClickUp() {
            int idx = animIdx;
            MoveViewPointAnimButtonPosition(idx, idx - 1);
        }

        public void OnClickDown() {
            int idx = animIdx;
            MoveViewPointAnimButtonPosition(idx, idx + 1);
        }

        public void OnClickDelete() {
            int idx = animIdx;
            DeleteViewPointAnim(idx);
        }

        public void DeleteViewPointAnim(int idx) {
            if(ViewPointAnimManager.Instance.DeleteViewPointAnim(idx)) {
                StartCoroutine(_DeleteViewPointAnim(idx));
            }           
        }

        /// <summary>
        /// Destroy only takes effect later in the frame, and until then childCount and GetChild
        /// still include the removed button. The loop therefore waits for the end of the frame
        /// before renumbering.
        /// </summary>
        IEnumerator _DeleteViewPointAnim(int idx) {
            if (idx >= 0 && idx < itemsTrans.childCount) {
                Destroy(itemsTrans.GetChild(idx).gameObject);
                yield return new WaitForEndOfFrame();
                for (int i = idx; i < itemsTrans.childCount; ++i) {
                    itemsTrans.GetChild(i).GetComponent<ViewPointAnimButton>().ResetIndex();
                }
                // Keeps animIdx on the same anim: deleting the selected one clears it, and
                // deleting one above it moves it up by one.
                if (idx == animIdx) {
                    animIdx = -1;
                } else if(animIdx > idx) {
                    animIdx--;
                }
                if (OnItemChange != null) {
                    OnItemChange();
                }
            }
        }

        /// <summary>
        /// With idx -1 the button stays last. Any other idx places it at that sibling index to
        /// match the insert in animList.
        /// </summary>
        ViewPointAnimButton CreateViewPointAnimButton(ViewPointAnim vpAnim, int idx) {
            GameObject buttonGO = Instantiate(buttonPrefab) as GameObject;
            buttonGO.transform.SetParent(itemsTrans);
            if(idx != -1) {
                buttonGO.transform.SetSiblingIndex(idx);
            }           

            ViewPointAnimButton animButton = buttonGO.GetComponent<ViewPointAnimButton>();
            if (animButton == null) {
                animButton = buttonGO.AddComponent<ViewPointAnimButton>();
            }
            animButton.SetViewPointAnim(vpAnim);
            animButton.ResetIndex();

            // Drag events from the child named DragArea are routed back here for deleting and
            // reordering.
            DragMe dg = buttonGO.transform.FindChild("DragArea").GetComponent<DragMe>();
            if (dg == null) {
                dg = buttonGO.transform.FindChild("DragArea").gameObject.AddComponent<DragMe>();
            }
            dg.OnDelete += this.OnDeleteButton;
            dg.OnMovePos += OnChangeButtonPos;
            if (OnItemChange != null) {
                OnItemChange();
            }
            return animButton;
        }

        /// <summary>
        /// Both indices must be valid and different, or nothing happens. The sibling move mirrors
        /// ChangePos, so only buttons between the two positions change index and need renumbering.
        /// </summary>
        void MoveViewPointAnimButtonPosition(int srcPos, int destPos) {
            if (srcPos < 0 || srcPos >= itemsTrans.childCount) {
                return;
            }
            if (destPos < 0 || destPos >= itemsTrans.childCount) {
                return;
            }
            if (srcPos == destPos) {
                return;
            }
            ViewPointAnimManager.Instance.ChangePos(srcPos, destPos);
            itemsTrans.GetChild(srcPos).SetSiblingIndex(destPos);
            int sMinPos = Mathf.Min(srcPos, destPos);
            int sMaxPos = Mathf.Max(srcPos, destPos);
            for (int i = sMinPos; i <= sMaxPos; ++i) {
                itemsTrans.GetChild(i).GetComponent<ViewPointAnimButton>().ResetIndex();
            }
            // Moving 1 to 3 shifts the anims at 2 and 3 up by one, so a selection at 2 becomes 1.
            // Moving 3 to 1 turns a selection at 2 into 3.
            if(animIdx == srcPos) {
                animIdx = destPos;
            } else if(animIdx >= sMinPos && animIdx <= sMaxPos) {
                if(srcPos > destPos) {
                    animIdx++;
                } else if(srcPos < destPos) {
                    animIdx--;
                }
            }
            if(OnItemChange != null) {
                OnItemChange();
            }
        }

        void OnDeleteButton(GameObject obj) {
            // Reads the current sibling index at event time, since earlier deletes or moves may
            // have shifted this button.
            int idx = obj.transform.GetSiblingIndex();
            DeleteViewPointAnim(idx);
        }

        void OnChangeButtonPos(GameObject obj, int pos) {
            MoveViewPointAnimButtonPosition(obj.transform.GetSiblingIndex(), pos);
        }        

        public void LoadViewPointAnimButton() {
            // Detaches the old buttons so the rebuild starts from an empty parent and indices
            // start at 0. The detached objects are not destroyed here.
            itemsTrans.DetachChildren();            
            for (int i = 0; i < ViewPointAnimManager.Instance.animList.Count; ++i) {
                CreateViewPointAnimButton(ViewPointAnimManager.Instance.animList[i], -1);
            }
            // After a rebuild, the first anim is selected if there is one.
            if (itemsTrans.childCount > 0) {
                itemsTrans.GetChild(0).GetComponent<ViewPointAnimButton>().OnApplyClick(false);
            }
        }

        void OnLoadViewPointAnimButton() {
            LoadViewPointAnimButton();
            // Unsubscribes so each subscription triggers only one rebuild.
            ViewPointAnimManager.Instance.OnLoadCompelete -= OnLoadViewPointAnimButton;
        }
    }
}
