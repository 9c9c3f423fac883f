/*
 * Shows one preview button for each viewpoint and each viewpoint animation whose showIn3D is set,
 * taken from ViewPointManager and ViewPointAnimManager. Start begins or joins both loads. The
 * process counter reaches 2 only when both have finished, and that is when ResetUI first builds
 * the buttons. Later list changes in ViewPointPanel or ViewPointAnimPanel rebuild them again.
 * ResetUI reuses the children of itemTrans, with view buttons first and animation buttons after
 * them, and adds or removes only the difference in count before FillButtonInfo binds each child to
 * its item. Hovered buttons call ShowInfo and HideInfo to move and fill a single shared info box.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Dranonor
{
    public class ViewPointPreviewPanel : MonoBehaviour
    {
        public static ViewPointPreviewPanel Instance { get; private set; }

        public GameObject viewPrefab;
        public GameObject animPrefab;
        public RectTransform itemTrans;
        public RectTransform infoTrans;
        /// <summary>
        /// Found under infoTrans in Awake; they stay null when infoTrans is not set.
        /// </summary>
        RawImage infoImage;
        Text infoTitle;

        Toggle tglGIF;
        /// <summary>
        /// Reads false, and ignores writes, when Awake found no toggle.
        /// </summary>
        public bool GIFToggle
        {
            get
            {
                if (tglGIF != null)
                {
                    return tglGIF.isOn;
                }
                else
                {
                    return false;
                }

            }
            set
            {
                if (tglGIF != null)
                {
                    tglGIF.isOn = value;
                }
            }
        }

        /// <summary>
        /// Filtered copies of the managers' lists, refilled by GetShowViewPoint on each ResetUI.
        /// </summary>
        List<ViewPoint> viewList = new List<ViewPoint>();
        List<ViewPointAnim> animList = new List<ViewPointAnim>();
        /// <summary>
        /// Number of view and animation buttons now under itemTrans: children 0..viewCount-1 are
        /// view buttons and the next animCount are animation buttons.
        /// </summary>
        int viewCount = 0;
        int animCount = 0;
        /// <summary>
        /// Counts finished loads; 2 means both the viewpoint and the animation lists are ready.
        /// </summary>
        int process = 0;

        void Awake()
        {
            Instance = this;

            if (animPrefab == null)
            {
                animPrefab = Resources.Load<GameObject>("uGUI/ViewPoint/AnimPreviewBtn");
            }
            if (viewPrefab == null)
            {
                viewPrefab = Resources.Load<GameObject>("uGUI/ViewPoint/ViewPreviewBtn");
            }

            if (infoTrans != null)
            {
                infoImage = infoTrans.FindChild("image/img").GetComponent<RawImage>();
                infoTitle = infoTrans.FindChild("title/text").GetComponent<Text>();
            }

            tglGIF = transform.FindChild("gif").GetComponent<Toggle>();

            // The info box starts hidden until a button is hovered.
            HideInfo();
        }

        void Start()
        {
            process = 0;
            // The viewpoint load reports through OnViewPointComplete, which bumps process.
            ViewPointManager.Instance.LoadShowViewPoint(OnViewPointComplete);
            // loadState 0 counts as already loaded; -1 starts a load and 1 waits for the one under
            // way, and in both cases OnLoadCompelete brings the second increment.
            if (ViewPointAnimManager.Instance.loadState == 0)
            {
                process++;
            }
            else if (ViewPointAnimManager.Instance.loadState == -1)
            {
                ViewPointAnimManager.Instance.OnLoadCompelete += OnViewPointAnimComplete;
                ViewPointAnimManager.Instance.LoadAnims();
            }
            else if(ViewPointAnimManager.Instance.loadState == 1)
            {
                ViewPointAnimManager.Instance.OnLoadCompelete += OnViewPointAnimComplete;
            }

            // Reached only when both loads finished before this point.
            if (process == 2)
            {
                ResetUI();
            }

            ViewPointPanel.Instance.OnItemChange += ResetUI;
            ViewPointAnimPanel.Instance.OnItemChange += ResetUI;
        }

        void OnViewPointComplete()
        {
            process++;
            if (process == 2)
            {
                ResetUI();
            }
        }

        void OnViewPointAnimComplete()
        {
            process++;
            if (process == 2)
            {
                ResetUI();
            }
            // Unsubscribes so that a later animation load does not bump process again.
            ViewPointAnimManager.Instance.OnLoadCompelete -= OnViewPointAnimComplete;
        }

        public void ShowInfo(Vector3 pos, Texture2D img, string title)
        {
            infoTrans.gameObject.SetActive(true);
            infoTrans.position = pos;
            infoImage.texture = img;
            infoTitle.text = title;
        }

        public void HideInfo()
        {
            infoTrans.gameObject.SetActive(false);
        }

        /// <summary>
        /// UI需要更新
        /// </summary>
        public void UpdateUI()
        {
            // Skips the rebuild while this panel's object is inactive.
            if (gameObject.activeSelf)
            {
                ResetUI();
            }
        }

        public void ResetUI()
        {
            // 获取显示的视点列表
            GetShowViewPoint();

            #region 检查按钮个数
            // Extra view buttons are removed from the end of the view block; detaching them before
            // destroying takes them out of itemTrans at once, so the index math below already sees
            // the shorter list.
            int surplusButtons = viewCount - viewList.Count;
            if (surplusButtons > 0)
            {
                for (int i = viewCount - 1; i >= viewList.Count; i--)
                {
                    GameObject old = itemTrans.GetChild(i).gameObject;
                    old.transform.SetParent(null);
                    DestroyObject(old);
                }
            }
            else if (surplusButtons < 0)
            {
                for (int i = viewCount; i < viewList.Count; i++)
                {
                    GameObject obj = GameObject.Instantiate(viewPrefab);
                    obj.transform.SetParent(itemTrans);
                    // New view buttons are inserted at i so they stay in front of the animation
                    // buttons.
                    obj.transform.SetSiblingIndex(i);
                }
            }
            viewCount = viewList.Count;

            surplusButtons = animCount - animList.Count;
            if (surplusButtons > 0)
            {
                for (int i = animCount - 1; i >= animList.Count; i--)
                {
                    // Animation buttons start at viewCount, which already holds the new view
                    // count. Example: with 3 views and 2 animations before and 2 and 1 after, view
                    // child 2 goes first, then the animation at 2 + 1 = 3.
                    GameObject old = itemTrans.GetChild(viewCount + i).gameObject;
                    old.transform.SetParent(null);
                    DestroyObject(old);
                }
            }
            else if (surplusButtons < 0)
            {
                for (int i = animCount; i < animList.Count; i++)
                {
                    GameObject obj = GameObject.Instantiate(animPrefab);
                    // Animation buttons are appended after all the others.
                    obj.transform.SetParent(itemTrans);
                }
            }
            animCount = animList.Count;
            #endregion

            FillButtonInfo();
        }

        void GetShowViewPoint()
        {
            // Only items with showIn3D are kept, in the managers' order.
            viewList.Clear();
            for (int i = 0; i < ViewPointManager.Instance.viewList.Count; i++)
            {
                ViewPoint view = ViewPointManager.Instance.viewList[i];
                if (view.showIn3D)
                {
                    viewList.Add(view);
                }
            }

            animList.Clear();
            for (int i = 0; i < ViewPointAnimManager.Instance.animList.Count; i++)
            {
                ViewPointAnim anim = ViewPointAnimManager.Instance.animList[i];
                if (anim.showIn3D)
                {
                    animList.Add(anim);
                }
            }
        }

        void FillButtonInfo()
        {
            // idx walks across both blocks, so the n-th child is bound to the n-th item of
            // viewList followed by animList; both kinds use ViewPreviewBtn, which is added if the
            // prefab lacks it.
            int idx = 0;
            for (int i = 0; i < viewList.Count; i++)
            {
                ViewPreviewBtn viewBtn = itemTrans.GetChild(idx).GetComponent<ViewPreviewBtn>();
                if(viewBtn == null)
                {
                    viewBtn = itemTrans.GetChild(idx).gameObject.AddComponent<ViewPreviewBtn>();
                }
                viewBtn.SetViewPoint(viewList[i]);
                idx++;
            }
            for (int i = 0; i < animList.Count; i++)
            {
                ViewPreviewBtn animBtn = itemTrans.GetChild(idx).GetComponent<ViewPreviewBtn>();
                if (animBtn == null)
                {
                    animBtn = itemTrans.GetChild(idx).gameObject.AddComponent<ViewPreviewBtn>();
                }
                animBtn.SetViewPointAnim(animList[i]);
                idx++;
            }
        }
    }
}
