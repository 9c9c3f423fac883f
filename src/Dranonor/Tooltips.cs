/*
 * A tooltip component that keeps one shared instance and a "Hints" box child with a Text inside
 * it. When the object has no children, Awake builds both; it then looks them up and hides the box.
 * RegisterTip attaches a TooltipTrigger holding the text to a target object. ShowTooltip fills in
 * the text, shows the box and places it according to showMode. Awake must run first, since hints
 * and tipsText stay null until then.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Dranonor
{
    public class Tooltips : MonoBehaviour
    {
        public enum TipsShowMode
        {
            Fixed,  // 固定显示
            Mouse,  // 鼠标位置显示
            Offset, // 固定Offset显示
        }

        protected GameObject hints;
        protected Text tipsText;
        /// <summary>
        /// In Offset mode the box is placed 20 units below the given position: pos (100, 300, 0)
        /// gives (100, 280, 0).
        /// </summary>
        private Vector3 offset = new Vector3(0f, -20f, 0f);
        protected TipsShowMode showMode = TipsShowMode.Offset;

        public static Tooltips Instance { get; private set; }

        void Awake()
        {
            // Each Awake overwrites Instance, so if two such objects exist, the one that wakes
            // last is the one reached.
            Instance = this;
            // A blank prefab (one the project lacks) gets the hints box and its text.
            if (transform.childCount == 0)
            {
                Transform box = new GameObject("Hints", typeof(RectTransform)).transform;
                box.SetParent(transform, false);
                new GameObject("Text").AddComponent<Text>().transform.SetParent(box, false);
            }
            hints = transform.FindChild("Hints").gameObject;
            tipsText = transform.FindChild("Hints/Text").GetComponent<Text>();

            if (hints == null)
            {
                Debug.Log("hints gameObject don't find. ");
            }
            if (tipsText == null)
            {
                Debug.Log("tips text don't find. ");
            }

            HideTooltip();
        }

        public void RegisterTip(GameObject obj, string tips)
        {
            TooltipTrigger trigger = obj.AddComponent<TooltipTrigger>();
            trigger.tips = tips;
        }

        public void ShowTooltip(string tips, Vector3 pos)
        {
            tipsText.text = tips;
            hints.SetActive(true);

            switch (showMode)
            {
                case TipsShowMode.Mouse:
                    hints.transform.position = Input.mousePosition;
                    break;
                case TipsShowMode.Offset:
                    hints.transform.position = pos + offset;
                    break;
                default:
                    break;
            }
        }

        public void HideTooltip()
        {
            hints.SetActive(false);
        }
    }
}
