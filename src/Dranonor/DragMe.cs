/*
 * Lets a list item inside a scroll view be dragged to reorder or delete it. OnBeginDrag finds the
 * enclosing Canvas and ScrollRect, then the ScrollRect's children named Items, Scrollbar and
 * PlaceHolder, and spawns a floating copy of the item. SetDraggedPosition moves that copy and
 * sorts the pointer position against the mask rectangle into scrollDir. Update auto-scrolls while
 * scrollDir is 1 or 2, and OnEndDrag turns the final scrollDir into an OnDelete or OnMovePos event
 * before destroying the copy. The component sits on a child of the item, so both events pass
 * transform.parent.gameObject.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Dranonor
{
    [RequireComponent (typeof (Image))]
    public class DragMe : MonoBehaviour,IBeginDragHandler, IDragHandler,IEndDragHandler {

        public bool dragOnSurfaces = false;
    
        /// <summary>
        /// Raised with the item when it is released to the left or right of the mask rectangle.
        /// </summary>
        public event Action<GameObject> OnDelete;
        /// <summary>
        /// Raised with the item and its new sibling index, already reduced by one when the item
        /// moves down past its own slot.
        /// </summary>
        public event Action<GameObject,int> OnMovePos;

        private GameObject draggingBtn ;
        private RectTransform draggingTrans;

        private RectTransform maskPlane;
        private RectTransform itemsPlane;
        private Scrollbar scrollBar;
        private RectTransform placeHolder;

        /// <summary>
        /// Insertion slot from 0 to childCount, counted between rows; it is updated only while the
        /// pointer is inside the mask.
        /// </summary>
        private int targetPos;

        private GridLayoutGroup gridGroup;

        private bool dragging;
        /// <summary>
        /// -1 means a release would delete, 0 means reorder inside the mask, 1 and 2 mean
        /// auto-scroll; only 0 shows the placeholder.
        /// </summary>
        private int scrollDir;
        /// <summary>
        /// Countdown to the next auto-scroll step. It is reset to 0 so the first step happens on
        /// the next frame, then repeats every scrollCD seconds.
        /// </summary>
        private float scrollTime = 0.0f;
        private float scrollCD = 0.5f;

        public void OnBeginDrag(PointerEventData eventData)
        {
            // Without both a Canvas and a ScrollRect above the item, dragging stays false, so
            // OnDrag and Update do nothing.
            Canvas topCanvas = Util.FindInParents<Canvas>(gameObject);
            if (topCanvas == null)
            {
                return;
            }
            ScrollRect scroll = Util.FindInParents<ScrollRect>(gameObject);
            if (scroll == null)
                return;

            maskPlane = scroll.gameObject.transform as RectTransform;
            itemsPlane = maskPlane.FindChild("Items") as RectTransform;
            scrollBar = maskPlane.FindChild("Scrollbar").GetComponent<Scrollbar>();
            placeHolder = maskPlane.FindChild("PlaceHolder") as RectTransform;
            gridGroup = itemsPlane.GetComponent<GridLayoutGroup>();

            if (draggingBtn == null)
            {
                // Clones the whole item. A CanvasGroup with blocksRaycasts off keeps the copy from
                // catching pointer raycasts, so objects under it still receive events, and its
                // size is set to one grid cell.
                draggingBtn = GameObject.Instantiate(transform.parent.gameObject);
                var group = draggingBtn.AddComponent<CanvasGroup>();
                group.blocksRaycasts = false;
                draggingTrans = draggingBtn.GetComponent<RectTransform>();
                draggingTrans.sizeDelta = gridGroup.cellSize;
            }

            // Reparenting to the canvas and making the copy the last sibling draws it above the
            // list.
            draggingBtn.transform.SetParent(topCanvas.transform, false);
            draggingBtn.transform.SetAsLastSibling();
            draggingBtn.SetActive(true);

            dragging = true;
            scrollTime = 0;
            scrollDir = 0;

            SetDraggedPosition(eventData);
        }

        public void OnDrag(PointerEventData data)
        {
            if (dragging && draggingBtn != null)
                SetDraggedPosition(data);
        }


        private void SetDraggedPosition(PointerEventData data)
        {
            Vector3 globalMousePos;
            // Moves the copy to the pointer on the canvas plane; if the conversion fails, the copy
            // keeps its last position.
            if (RectTransformUtility.ScreenPointToWorldPointInRectangle(draggingTrans.parent as RectTransform,
                data.position,
                data.pressEventCamera,
                out globalMousePos))
            {
                draggingTrans.position = globalMousePos;
            }
            Vector2 curPos;
            // The pointer in the mask's local space picks the mode: outside left or right means
            // delete, y less than maskRect.top or greater than maskRect.bottom means scroll, and
            // anything else means reorder.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(maskPlane,
                data.position,
                data.pressEventCamera,
                out curPos);

            Rect maskRect = maskPlane.rect;
            if (curPos.x < maskRect.left || curPos.x > maskRect.right)
            {
                scrollDir = -1; //delete button
                scrollTime = 0;
                    
            }
            else if (curPos.y < maskRect.top)
            {
                scrollDir = 1;  //up
            }
            else if (curPos.y > maskRect.bottom)
            {
                scrollDir = 2;  //down
            }
            else
            {
                scrollDir = 0;
                scrollTime = 0;

                //calc target position
                float itemHeight = gridGroup.cellSize.y + gridGroup.spacing.y;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(itemsPlane,
                    data.position,
                    data.pressEventCamera,
                    out curPos);

                // Rounds the distance from the Items origin to the nearest row boundary. For
                // example, cell height 40 and spacing 10 give itemHeight 50, and y = -120 gives
                // floor(2.4 + 0.5) = 2.
                int target = Mathf.FloorToInt(Mathf.Abs(curPos.y) / itemHeight + 0.5f);
                targetPos = Mathf.Clamp(target, 0, itemsPlane.childCount);

                Vector3 wpos;
                // The placeholder sits half a row above the target child, or half a row below the
                // last child when the slot is the end.
                if (targetPos < itemsPlane.childCount)
                {
                    wpos = itemsPlane.GetChild(targetPos).position;
                    wpos.y += itemHeight * 0.5f;
                }
                else
                {
                    wpos = itemsPlane.GetChild(targetPos - 1).position;
                    wpos.y -= itemHeight * 0.5f;
                }
                placeHolder.position = wpos;
            }

            if (scrollDir == 0 && !placeHolder.gameObject.activeSelf)
                placeHolder.gameObject.SetActive(true);
            else if (scrollDir != 0 && placeHolder.gameObject.activeSelf)
                placeHolder.gameObject.SetActive(false);
        }


        public void OnEndDrag(PointerEventData eventData)
        {
            if (dragging)
            {
                if (scrollDir == -1 && OnDelete != null)
                    OnDelete(transform.parent.gameObject);
                if (scrollDir == 0 && OnMovePos != null)
                {
                    int placeTargetPos = targetPos;
                    // targetPos counts slots with the dragged item still in place, so moving down
                    // removes one; for example, index 1 dropped at slot 3 becomes index 2.
                    if (targetPos > transform.parent.GetSiblingIndex())
                    {
                        placeTargetPos --;
                    }
                    OnMovePos(transform.parent.gameObject, placeTargetPos);
                }
            }
            EndDrag();
        }


        void EndDrag()
        {
            if (draggingBtn != null)
            {
                // The copy is destroyed after each drag and rebuilt by the next OnBeginDrag.
                GameObject.Destroy(draggingBtn);
                draggingBtn = null;
            }
            if (placeHolder.gameObject.activeSelf)
                placeHolder.gameObject.SetActive(false);
            dragging = false;
            scrollDir = 0;
        }

        void Update()
        {
            if (dragging)
            {
                // Delete mode (-1) never scrolls; mode 0 only counts the timer down.
                if (scrollDir >= 0)
                {
                    scrollTime -= Time.deltaTime;
                    if (scrollTime <= 0)
                    {
                        // Each step moves the scrollbar by the visible fraction of the content,
                        // roughly one page: mode 1 lowers the value and mode 2 raises it.
                        if (scrollDir == 1)
                            scrollBar.value -= maskPlane.rect.height / itemsPlane.rect.height;
                        else if (scrollDir == 2)
                            scrollBar.value += maskPlane.rect.height / itemsPlane.rect.height;
                        scrollTime = scrollCD;
                    }
                }

                // Releasing the right mouse button cancels the drag; a later OnEndDrag then sees
                // dragging false and raises no event.
                if (Input.GetMouseButtonUp(1))
                {
                    dragging = false;
                    EndDrag();

                }


            }
        }
        
    }
}
