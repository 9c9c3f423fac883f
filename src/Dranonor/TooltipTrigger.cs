using UnityEngine;
using UnityEngine.EventSystems;

namespace Dranonor
{
    /// <summary>
    /// Gives a uGUI element a tooltip: while the pointer is over it, Tooltips shows tips below
    /// the element. Disabling the trigger, as the popup menus do during their animation, takes
    /// its tooltip away.
    /// </summary>
    public class TooltipTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public string tips = string.Empty;

        bool showing;

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!enabled || string.IsNullOrEmpty(tips) || Tooltips.Instance == null)
                return;
            Tooltips.Instance.ShowTooltip(tips, transform.position);
            showing = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            Hide();
        }

        void OnDisable()
        {
            Hide();
        }

        void Hide()
        {
            if (showing && Tooltips.Instance != null)
                Tooltips.Instance.HideTooltip();
            showing = false;
        }
    }
}
