/*
 * Extends the placement menu with a video panel for a VideoProbe, covering field of view, view
 * length, pitch, URL and a toggle for the frustum body. Show keeps the probe and also sets the
 * inherited placement field to it. CloseOthersPanel closes every panel except the one being shown,
 * then positions and activates that one. The numeric fields apply on end of edit and rebuild the
 * view frustum only when the value actually changes.
 */
using Dranonor;
using UnityEngine;
using System;
using UnityEngine.UI;
using Beebyte.Obfuscator;
namespace QuameLor
{
    public class VideoProbeMenu : PlacementMenu
    {
        public GameObject panelVideo_cn;
        public GameObject panelVideo_en;
        public GameObject panelVideo;
        public Toggle toggleVideo;
        
        protected VideoProbe videoProbe;

        private Toggle openFrustum;
        protected InputField txtAngle;
        protected InputField txtLength;
        protected InputField txtPitch;
        protected InputField txtUrl;
        
        protected override void Init()
        {
            base.Init();
            if (Language.language == "cn")
            {
                panelVideo = panelVideo_cn;
            }
            else
            {
                panelVideo = panelVideo_en;
            }
            openFrustum = panelVideo.transform.FindChild("tgl_frustum").GetComponent<Toggle>();
            txtAngle = panelVideo.transform.FindChild("txt_angle/input").GetComponent<InputField>();
            txtLength = panelVideo.transform.FindChild("txt_length/input").GetComponent<InputField>();
            txtPitch = panelVideo.transform.FindChild("txt_pitch/input").GetComponent<InputField>();
            txtUrl = panelVideo.transform.FindChild("txt_url/input").GetComponent<InputField>();
            openFrustum.onValueChanged.AddListener(OnOpenFrustum);
            txtAngle.onEndEdit.AddListener(OnAngleChange);
            txtLength.onEndEdit.AddListener(OnLengthChange);
            txtPitch.onEndEdit.AddListener(OnPitchChange);
            txtUrl.onEndEdit.AddListener(OnUrlChange);
        }

        public override Boolean CheckType(BaseObject bo)
        {
            // Both the tag and the class ID must match, so other objects that share the tag are
            // rejected.
            return menuTag == bo.TagString && bo.ClsID == eCLS.IDC_VIDEOPROBE;
        }

        public override Boolean Show(Boolean show, BaseObject obj)
        {
            base.Show(show, obj);
            // Called with no argument, so every panel, including the video panel, is closed.
            CloseOthersPanel();

            this.show = show;
            if (show)
            {
                videoProbe = obj as VideoProbe;
                if (videoProbe == null)
                {
                    Debug.LogError("videoProbe == null");
                }
            }
            else
            {
                videoProbe = null;
            }
            // Runs on both branches, so placement is cleared on hide along with videoProbe.
            placement = videoProbe;
            return show;
        }

        protected override void AcceptModify()
        {
            base.AcceptModify();
        }

        protected void CloseVideoPanel()
        {
            if (panelVideo.activeSelf)
            {
                toggleVideo.isOn = false;
            }
        }

        protected override void CloseOthersPanel(GameObject showPanel = null)
        {
            // Each panel is compared with showPanel by reference; passing null closes all four and
            // activates none.
            if (panelParam != showPanel)
            {
                CloseParamPanel();
            }
            if (panelDataPoint != showPanel)
            {
                CloseDataPointPanel();
            }
            if (panelProperty != showPanel)
            {
                ClosePropertyPanel();
            }
            if (panelVideo != showPanel)
            {
                CloseVideoPanel();
            }

            if (showPanel != null)
            {
                RectTransform rect = showPanel.transform as RectTransform;
                rect.anchoredPosition = GetDialogPos(rect);
                showPanel.SetActive(true);
            }
        }
        public void OnVideoProbe(Toggle toggle)
        {
            if (toggle.isOn)
            {
                // Opening the video panel closes the other three and places this one before the
                // fields are loaded from the probe.
                CloseOthersPanel(panelVideo);
                openFrustum.isOn = videoProbe.IsShowFrustumBody();
                txtAngle.text = videoProbe.fieldOfView.ToString("F2");
                txtLength.text = videoProbe.viewLength.ToString("F2");
                txtPitch.text = videoProbe.Pitch.ToString("F2");
                // A null or empty URL is shown as an empty field.
                if (String.IsNullOrEmpty(videoProbe.URL))
                {
                    txtUrl.text = string.Empty;
                }
                else
                {
                    txtUrl.text = videoProbe.URL;
                }

                if (SimpleHandle.Instance) SimpleHandle.Instance.Enabled(false);
            }
            else
            {
                StartCoroutine(MiniMenu.Instance.CloseMenuOnEndFrame(panelVideo));
                if (SimpleHandle.Instance) SimpleHandle.Instance.Enabled(true);
            }
        }

        void Start()
        {
            // All four panels start hidden.
            panelParam.SetActive(false);
            panelDataPoint.SetActive(false);
            panelProperty.SetActive(false);
            panelVideo.SetActive(false);

            ShowDataPointGuide(true);
        }

        void OnOpenFrustum(Boolean toggle)
        {
            if (videoProbe == null)
                return;

            // Shows or hides the frustum body only when the toggle disagrees with the probe, then
            // records the new state in opened.
            if (videoProbe.IsShowFrustumBody() != toggle)
            {
                if (toggle)
                {
                    videoProbe.ShowFrustumBody();
                }
                else
                {
                    videoProbe.HideFrustumBody();
                }
                videoProbe.opened = toggle;
            }
        }

        void OnAngleChange(String input)
        {
            // onEndEdit fires once editing finishes; an empty field is skipped, and an unchanged
            // value avoids rebuilding the frustum.
            if (String.IsNullOrEmpty(input)) return;

            float value = float.Parse(input);
            if (value != videoProbe.fieldOfView)
            {
                videoProbe.fieldOfView = value;
                videoProbe.CreateViewFrustum();
            }
        }

        void OnLengthChange(String input)
        {
            if (String.IsNullOrEmpty(input))  return;

            float value = float.Parse(input);
            if (value != videoProbe.viewLength)
            {
                videoProbe.viewLength = value;
                videoProbe.CreateViewFrustum();
            }
        }

        void OnPitchChange(String input)
        {
            if (String.IsNullOrEmpty(input)) return;

            float value = float.Parse(input);
            if (value != videoProbe.Pitch)
            {
                videoProbe.Pitch = value;
                videoProbe.CreateViewFrustum();
            }
        }

        void OnUrlChange(String input)
        {
            // Empty input returns early, so clearing the field leaves the stored URL as it was.
            if (string.IsNullOrEmpty(input)) return;
           
            string value = input;
            if (value != videoProbe.URL)
            {
                videoProbe.URL = value;
            }
        }
    }
}
