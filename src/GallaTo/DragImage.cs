/*
 * Forwards drags to SetMapInfoState by the dragged object's name: "pivot", "start" or "end". Other
 * names are ignored, and nothing happens when no SetMapInfoState instance exists.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace GallaTo
{
    public class DragImage : MonoBehaviour,IDragHandler {

        public void OnDrag(PointerEventData eventData)
        {
            if (SetMapInfoState.Instance != null)
            {
                if (eventData.pointerDrag.name == "pivot")
                {
                    SetMapInfoState.Instance.OnDragPivot(eventData.position);
                }
                else if (eventData.pointerDrag.name == "start")
                {
                    SetMapInfoState.Instance.OnDragStart(eventData.position);
                }
                else if (eventData.pointerDrag.name == "end")
                {
                    SetMapInfoState.Instance.OnDragEnd(eventData.position);
                }
            }
           
        }

       
    }
}
