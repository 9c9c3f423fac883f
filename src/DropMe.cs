/*
 * Receives UI drop events and returns without acting on them.
 */
using UnityEngine;
using UnityEngine.EventSystems;


public class DropMe : MonoBehaviour, IDropHandler
{

    public void OnDrop(PointerEventData data)
    {
        if (data.pointerDrag == null)
            return;
    }
}
