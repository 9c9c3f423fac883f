/*
 * Drives one key row in the key editing list. Setup finds the row's controls by child path and
 * wires their events, and SetViewPointKey fills them from a ViewPointKey. Edits are written
 * straight into the key and then saved through ViewPointKeyPanel. Selection is kept exclusive by
 * broadcasting Deselect to the sibling rows before selecting this one.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using LitJson;

namespace Dranonor {
    public class ViewPointKeyButton : ViewPointButton {
        InputField desc;
        InputField keep;
        InputField time;

        Button btnPlay;
        GameObject playObj;
        /// <summary>
        /// Every child path must exist in the row prefab. FindChild returns null for a missing one,
        /// and the GetComponent call after it then throws.
        /// </summary>
        protected override void Setup()
        {
            viewIdx = transform.FindChild("idx/lbl_index").GetComponent<Text>();
            screenShot = transform.FindChild("img_screenshot").GetComponent<RawImage>();
            reset = transform.FindChild("btn_reset").GetComponent<Button>();
            apply = transform.FindChild("btn_apply").GetComponent<Button>();
            delete = transform.FindChild("btn_del").GetComponent<Button>();

            //播放
            btnPlay = transform.FindChild("btn_Play").GetComponent<Button>();

            selectImage = transform.FindChild("img_forcus").GetComponent<Image>();
            bgImage = GetComponent<Image>();

            desc = transform.FindChild("txt_desc").GetComponent<InputField>();
            keep = transform.FindChild("txt_keepTime").GetComponent<InputField>();
            time = transform.FindChild("txt_moveTime").GetComponent<InputField>();
            playObj = transform.FindChild("btn_Play").gameObject;

            reset.onClick.AddListener(OnResetClick);
            apply.onClick.AddListener(OnApplyClick);
            delete.onClick.AddListener(OnDeleteClick);

            desc.onEndEdit.AddListener(OnChangeDecs);
            keep.onEndEdit.AddListener(OnChangeKeep);
            time.onEndEdit.AddListener(OnChangeTime);

            //播放按钮
            btnPlay.onClick.AddListener(OnClickPlay);
        }

        /// <summary>
        /// Fills the fields from the key. Later typing goes back into the key through the onEndEdit
        /// handlers.
        /// </summary>
        public void SetViewPointKey(ViewPointKey vpKey) {
            viewPoint = vpKey;
            screenShot.texture = viewPoint.screenShot;
            desc.text = vpKey.subtitle;
            keep.text = vpKey.keepTime.ToString();
            time.text = vpKey.transTime.ToString();
        }

        public ViewPointKey GetViewPointKey() {
            return viewPoint as ViewPointKey;
        }
        public void Deselect() {
            selectImage.gameObject.SetActive(false);
            playObj.SetActive(false);
        }
        /// <summary>
        /// Shows the focus frame and play button and records this row's index in the panel.
        /// Deselect hides both again.
        /// </summary>
        public override void Select() {
            selectImage.gameObject.SetActive(true);
            ViewPointKeyPanel.Instance.keyIdx = idx;
            playObj.SetActive(true);
        }

        public void OnClickPlay()
        {
            ViewPointKeyPanel.Instance.PlayAnim(idx);
            ViewPointAnimPlayMenu.Instance.ShowPlayMenu(true);
        }

        /// <summary>
        /// The old URL is read before Snapshot replaces the screenshot, so the superseded image can
        /// be deleted on the server while the new one is saved.
        /// </summary>
        private void OnResetClick() {
            string imgURL = viewPoint.imgURL;
            viewPoint.Snapshot();
            screenShot.texture = viewPoint.screenShot;

            ViewPointWebServer.Instance.DeleteImage(imgURL, (string imgName) => {
                Debug.Log("________视点系统：截图删除成功");
            }, (string error) => {
                Debug.Log("________视点系统：截图删除出错：" + error);
            });
            
            ViewPointKeyPanel.Instance.SaveViewPointKey(GetViewPointKey(), true, true);
            
        }

        private void OnApplyClick() {
            OnApplyClick(true);            
        }

        private void OnDeleteClick() {
            ViewPointKeyPanel.Instance.DeleteViewPointKeyButton(idx);
        }

        public void OnApplyClick(bool bapply) {
            // BroadcastMessage reaches every row under the same parent, this one included, so all
            // rows are cleared before this one is selected. DontRequireReceiver lets children
            // without a Deselect method pass silently.
            transform.parent.BroadcastMessage("Deselect", SendMessageOptions.DontRequireReceiver);
            Select();
            // With false the row is selected without calling Apply on the key.
            if (bapply) {
                viewPoint.Apply();
            }
            
        }

        void OnChangeDecs(string input) {
            // Saving happens only when the text actually changed, so leaving the field untouched
            // sends nothing.
            if(GetViewPointKey().subtitle != input) {
                desc.text = input;
                GetViewPointKey().subtitle = input;
                ViewPointKeyPanel.Instance.SaveViewPointKey(null, false, false);
            }           
        }

        void OnChangeKeep(string input) {
            // An empty entry is rejected by putting the stored value back into the field.
            if(string.IsNullOrEmpty(input)) {
                keep.text = GetViewPointKey().keepTime.ToString();
                return;
            }
            ViewPointKey vpKey = GetViewPointKey();
            float ft = float.Parse(input);
            // An equal value skips the save, so confirming the same number sends nothing.
            if(ft != vpKey.keepTime) {
                vpKey.keepTime = ft;
                ViewPointKeyPanel.Instance.SaveViewPointKey(null, false, true);
            }           
        }

        void OnChangeTime(string input) {
            // Gets the same handling as the keep time, applied to transTime.
            if (string.IsNullOrEmpty(input)) {
                time.text = GetViewPointKey().transTime.ToString();
                return;
            }
            ViewPointKey vpKey = GetViewPointKey();
            float ft = float.Parse(input);
            if (ft != vpKey.transTime) {
                vpKey.transTime = ft;
                ViewPointKeyPanel.Instance.SaveViewPointKey(null, false, true);
            }          
        }
    }
}
