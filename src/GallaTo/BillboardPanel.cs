/*
 * Edits the billboard of one placement. A dropdown chooses a template, index 0 meaning no
 * billboard, and previewImgs holds the templates by that same index. SetShow loads the placement's
 * current settings and opens the dialog. OnOK either strips the billboard or writes the chosen
 * template's texts, tag and flags through BillboardConfiger. OnOK also hooks the deselect and
 * clone callbacks. The tip flags set by ShowTips1 to ShowTips3 are read every frame in Update to
 * drive the tooltip.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GallaTo
{
    public class BillboardPanel : MonoBehaviour
    {
        public static  BillboardPanel Instance;

        public Button ok, close;
        public Dropdown dropDown, dropDownTag;
        public Toggle show3D, editVisible;

        public GameObject bg;

        public System.Collections.Generic.List<BillboardTemplate> previewImgs = new System.Collections.Generic.List<BillboardTemplate>();
        /// <summary>
        /// Placement being edited, set by SetShow; Start's first ChangeItem runs while it is null,
        /// which makes the templates show their default texts.
        /// </summary>
        private Dranonor.Placement target;

        private bool showTips1 = false;
        private bool showTips2 = false;
        private bool showTips3 = false;

        private void Awake()
        {
            Instance = this;
            ok.onClick.AddListener(OnOK);
            close.onClick.AddListener(OnClose);
            dropDown.onValueChanged.AddListener(ChangeItem);
        }


        // Use this for initialization
        private void Start()
        {
            ChangeItem(dropDown.value);
            dropDownTag.ClearOptions();
            dropDownTag.AddOptions(Dranonor.BillboardConfiger.Instance.GetTags());
            Hide();
        
        }

        /// <summary>
        /// Index 0 resets and hides every template and hides the tag, 3D and visibility controls.
        /// An index from 1 to Count-1 refreshes templates 1 and up from the target and shows only
        /// the chosen one. Any other index changes nothing.
        /// </summary>
        private void ChangeItem(int idx)
        {
            if (idx == 0)
            {
                for (int i = 0; i < previewImgs.Count; i++)
                {
                    if (previewImgs[i] != null)
                    {
                        previewImgs[i].SetDefaultUI();
                        previewImgs[i].gameObject.SetActive(false);
                    }
                }
                dropDownTag.gameObject.SetActive(false);
                show3D.gameObject.SetActive(false);
                editVisible.gameObject.SetActive(false);
            }
            else if (idx > 0 && idx < previewImgs.Count)
            {
                for (int i = 1; i < previewImgs.Count; i++)
                {
                    previewImgs[i].SetUI(target);
                    if (i == idx)
                    {
                        previewImgs[i].gameObject.SetActive(true);
                    }
                    else
                    {
                        previewImgs[i].gameObject.SetActive(false);
                    }
                }
                dropDownTag.gameObject.SetActive(true);
                show3D.gameObject.SetActive(true);
                editVisible.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Index 0 removes the billboard: it clears the index and the clone callback, deletes the
        /// keys title0 to title4 and gives the handle and mini menu back.
        /// </summary>
        private void OnOK()
        {
            gameObject.SetActive(false);
            bg.SetActive(false);
            int idx = dropDown.value;
            if (idx == 0)//删除信息牌
            {
                target.BillboardIdx = 0;
                target.OnCloneOverCallback = null;
                for (int i = 0; i < 5; i++)
                {
                    string name = "title" + i;
                    if (target.propertyDict.ContainsKey(name))
                    {
                        target.propertyDict.Remove(name);
                    }
                }
                Dranonor.BillboardConfiger.Instance.Remove(target);
                if (SimpleHandle.Instance)
                {
                    SimpleHandle.Instance.Enabled(true);
                }
                if (MiniMenu.Instance)
                {
                    MiniMenu.Instance.Show(true);
                }
            }
            else if (idx > 0 && idx < previewImgs.Count)
            {
                // The old billboard is hidden before the new settings are written and shown again
                // afterwards.
                Dranonor.BillboardConfiger.Instance.ShowBillboard(false, target);
                previewImgs[idx].GetConfig(target);
                Dranonor.BillboardConfiger.Instance.Add(target);
                // The tag is looked up by dropdown index in the same GetTags list that Start used
                // to fill the options, so the two orders match.
                target.BillboardTag = Dranonor.BillboardConfiger.Instance.GetTags()[dropDownTag.value];
                target.Billboard3D = show3D.isOn;
                target.BillboardEditVisible = editVisible.isOn;
                Dranonor.BillboardConfiger.Instance.ShowBillboard(true, target);
                target.OnDeselectCallback = PreviewOver;

                target.OnCloneOverCallback = CloneOver;
            }
        }

        private void OnClose()
        {
            gameObject.SetActive(false);
            bg.SetActive(false);
            if (SimpleHandle.Instance)
            {
                SimpleHandle.Instance.Enabled(true);
            }
            if (MiniMenu.Instance)
            {
                MiniMenu.Instance.Show(true);
            }
        }

        /// <summary>
        /// ChangeItem is called directly because setting dropDown.value to the value it already
        /// holds raises no change event, so the templates would not refresh.
        /// </summary>
        public void SetShow(Dranonor.Placement plc)
        {
            if (plc == null)
            {
                return;
            }
            target = plc;
            ChangeItem(plc.BillboardIdx);
            dropDown.value = plc.BillboardIdx;
            dropDownTag.value = Dranonor.BillboardConfiger.Instance.GetTagIdx(plc.BillboardTag);
            show3D.isOn = plc.Billboard3D;
            editVisible.isOn = target.BillboardEditVisible;
            gameObject.SetActive(true);
            bg.SetActive(true);
        }

        public void Hide() {
            gameObject.SetActive(false);
            bg.SetActive(false);
        }

        /// <summary>
        /// Runs when the placement is deselected. A billboard that is not meant to stay visible
        /// while editing is hidden, and the handle and mini menu come back. The callback then
        /// removes itself, so it runs once.
        /// </summary>
        public void PreviewOver(Dranonor.Placement plc)
        {
            if (plc == null)
            {
                return;
            }
            if (plc.BillboardEditVisible)
            {
                // Returning early leaves the callback attached, so an edit-visible billboard keeps
                // being checked on later deselects.
                return;
            }

            if (plc.BillboardShow && Dranonor.BillboardConfiger.Instance)
            {
               
                Dranonor.BillboardConfiger.Instance.ShowBillboard(false, plc);
                if (SimpleHandle.Instance)
                {
                    SimpleHandle.Instance.Enabled(true);
                }
                if (MiniMenu.Instance)
                {
                    MiniMenu.Instance.Show(true);
                }
            }
            plc.OnDeselectCallback = null;
        }

        /// <summary>
        /// Shows the billboard on a cloned placement only when it is edit-visible.
        /// </summary>
        public void CloneOver(Dranonor.Placement plc)
        {
            if (plc == null)
            {
                return;
            }
            if (plc.BillboardEditVisible && Dranonor.BillboardConfiger.Instance)
            {
                
                Dranonor.BillboardConfiger.Instance.ShowBillboard(true, plc);
            }
        }

        /// <summary>
        /// Each set flag writes its fixed text to the tooltip every frame; when several are set,
        /// the last one written, tips 3, wins.
        /// </summary>
        private void Update()
        {
            if (showTips1)
            {
                Dranonor.TooltipPanel.Instance.Description = "选定“样式n”后可自定义这类样式名称";
            }

            if (showTips2)
            {
                Dranonor.TooltipPanel.Instance.Description = "点击牌上的文字直接修改";
            }

            if (showTips3)
            {
                Dranonor.TooltipPanel.Instance.Description = "确定后会自动保存信息牌设置。\n 每个物体仅支持并保存最后一个设置的信息牌。\n 所设信息牌将在场景预览时分类选择展示。";
            }
        }

        public void ShowTips1(bool show)
        {
            showTips1 = show;
        }
        public void ShowTips2(bool show)
        {
            showTips2 = show;
        }
        public void ShowTips3(bool show)
        {
            showTips3 = show;
        }
    }
}
