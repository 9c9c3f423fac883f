using UnityEngine;
using UnityEngine.UI;

namespace Dranonor
{
    /// <summary>
    /// One row of the viewpoint list: its number, its screenshot and the buttons that retake the
    /// screenshot, go to the viewpoint and delete it. The key and animation rows derive from it
    /// and find their own controls in Setup. idx is the row's sibling index, which is also the
    /// index of its viewpoint in the list.
    /// </summary>
    public class ViewPointButton : MonoBehaviour
    {
        protected Text viewIdx;
        protected RawImage screenShot;
        protected Button reset;
        protected Button apply;
        protected Button delete;
        protected Toggle showIn3D;
        protected Image selectImage;
        protected Image bgImage;

        protected int idx = -1;
        protected ViewPoint viewPoint;

        void Awake()
        {
            Setup();
        }

        /// <summary>
        /// Finds the row's controls, making those the prefab lacks, and wires the buttons.
        /// </summary>
        protected virtual void Setup()
        {
            viewIdx = GUIPanel.FindOrMake<Text>(transform, "idx/lbl_index");
            screenShot = GUIPanel.FindOrMake<RawImage>(transform, "img_screenshot");
            reset = GUIPanel.FindOrMake<Button>(transform, "btn_reset");
            apply = GUIPanel.FindOrMake<Button>(transform, "btn_apply");
            delete = GUIPanel.FindOrMake<Button>(transform, "btn_del");
            showIn3D = GUIPanel.FindOrMake<Toggle>(transform, "tgl_showIn3D");
            selectImage = GUIPanel.FindOrMake<Image>(transform, "img_forcus");
            bgImage = GetComponent<Image>();

            selectImage.gameObject.SetActive(false);

            reset.onClick.AddListener(OnResetClick);
            apply.onClick.AddListener(OnApplyClick);
            delete.onClick.AddListener(OnDeleteClick);
            showIn3D.onValueChanged.AddListener(OnChangeShow);
        }

        public void SetViewPoint(ViewPoint vp)
        {
            viewPoint = vp;
            if (screenShot != null)
                screenShot.texture = vp.screenShot;
            if (showIn3D != null)
                showIn3D.isOn = vp.showIn3D;
        }

        /// <summary>
        /// Takes the row's place in the list as its index; the number shown counts from 1.
        /// </summary>
        public void ResetIndex()
        {
            idx = transform.GetSiblingIndex();
            if (viewIdx != null)
                viewIdx.text = (idx + 1).ToString();
        }

        public virtual void Select()
        {
            selectImage.gameObject.SetActive(true);
            if (ViewPointPanel.Instance != null)
                ViewPointPanel.Instance.curIdx = idx;
        }

        public void Deselect()
        {
            selectImage.gameObject.SetActive(false);
        }

        void OnApplyClick()
        {
            OnApplyClick(true);
        }

        /// <summary>
        /// Selects this row alone; with bapply the camera and scene also go to the viewpoint.
        /// </summary>
        public void OnApplyClick(bool bapply)
        {
            if (transform.parent != null)
                transform.parent.BroadcastMessage("Deselect", SendMessageOptions.DontRequireReceiver);
            Select();
            if (bapply && viewPoint != null)
            {
                viewPoint.Apply();
            }
        }

        /// <summary>
        /// Retakes the screenshot and the scene state of the viewpoint from the current view.
        /// </summary>
        void OnResetClick()
        {
            if (viewPoint == null)
                return;
            viewPoint.Snapshot();
            screenShot.texture = viewPoint.screenShot;
        }

        void OnDeleteClick()
        {
            if (ViewPointPanel.Instance != null)
                ViewPointPanel.Instance.DeleteViewPointButton(idx);
        }

        void OnChangeShow(bool show)
        {
            if (viewPoint != null && viewPoint.showIn3D != show)
            {
                viewPoint.showIn3D = show;
                if (ViewPointPreviewPanel.Instance != null)
                    ViewPointPreviewPanel.Instance.UpdateUI();
            }
        }
    }
}
