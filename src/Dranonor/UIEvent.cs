/*
 * Turns Unity's pointer and drag callbacks on one GameObject into C# events that code can
 * subscribe to by name. AddEvent finds or adds the UIEvent component on the object and subscribes
 * the callback to the event whose name constant matches. RemoveEvent unsubscribes it and never
 * adds the component. Each EventTrigger override forwards the PointerEventData to its event's
 * subscribers and does nothing when there are none.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using Dranonor;

namespace Dranonor
{
    /// <summary>  
    /// UI事件类  
    /// </summary>  
    public class UIEvent : EventTrigger
    {
        #region 事件常量

        /// <summary>
        /// These values are matched by exact string in AddEvent and RemoveEvent, so callers should
        /// pass the constants rather than retyping the text; a name that matches none of them
        /// subscribes nothing.
        /// </summary>
        public const string BeginDrag = "drag_begin";
        public const string Drag = "drag";
        public const string EndDrag = "drag_end";
        public const string MouseClick = "mouse_click";
        public const string MouseEnter = "mouse_enter";
        public const string MouseExit = "mouse_exit";
        public const string MouseDown = "mous_down";
        public const string MouseUp = "mouse_up";
        public const string Drop = "drop";
        public const string Scroll = "scroll";

        #endregion

        #region 事件定义

        /// <summary>
        /// Each event is multicast: adding the same callback twice makes it run twice per Unity
        /// callback, and one RemoveEvent call takes off only one of those subscriptions.
        /// </summary>
        public event Action<PointerEventData> BeginDragEvent;
        public event Action<PointerEventData> DragEvent;
        public event Action<PointerEventData> EndDragEvent;
        public event Action<PointerEventData> MouseClickEvent;
        public event Action<PointerEventData> MouseEnterEvent;
        public event Action<PointerEventData> MouseExitEvent;
        public event Action<PointerEventData> MouseDownEvent;
        public event Action<PointerEventData> MouseUpEvent;
        public event Action<PointerEventData> DropEvent;
        public event Action<PointerEventData> ScrollEvent;

        #endregion

        #region 函数

        /// <summary>  
        /// 添加UI事件监听  
        /// </summary>  
        /// <param name="go">对象</param>  
        /// <param name="evt">事件名</param>  
        /// <param name="callback">回调函数</param>  
        public static void AddEvent(GameObject go, string evt, Action<PointerEventData> callback)
        {
            // A null object or callback, or a name equal to string.Empty, ends the call here; a
            // null name passes this check and matches no case below.
            if (go == null || evt == string.Empty || callback == null)
                return;

            // All listeners on one object share one UIEvent component, which is added only on the
            // first subscription; with an unknown name the component is still added even though no
            // event receives the callback.
            UIEvent uiEvt = go.GetComponent<UIEvent>();
            if (uiEvt == null)
                uiEvt = go.AddComponent<UIEvent>();

            switch (evt)
            {
                case UIEvent.BeginDrag:   uiEvt.BeginDragEvent += callback;  break;
                case UIEvent.Drag:        uiEvt.DragEvent += callback;       break;
                case UIEvent.EndDrag:     uiEvt.EndDragEvent += callback;    break;
                case UIEvent.MouseClick:  uiEvt.MouseClickEvent += callback; break;
                case UIEvent.MouseEnter:  uiEvt.MouseEnterEvent += callback; break;
                case UIEvent.MouseExit:   uiEvt.MouseExitEvent += callback;  break;
                case UIEvent.MouseDown:   uiEvt.MouseDownEvent += callback;  break;
                case UIEvent.MouseUp:     uiEvt.MouseUpEvent += callback;    break;
                case UIEvent.Drop:        uiEvt.DropEvent += callback;   break;
                case UIEvent.Scroll:      uiEvt.ScrollEvent += callback;   break;
            }
        }

        /// <summary>  
        /// 移除UI事件监听  
        /// </summary>  
        /// <param name="go">对象</param>  
        /// <param name="evt">事件名</param>  
        /// <param name="callback">回调函数</param>  
        public static void RemoveEvent(GameObject go, string evt, Action<PointerEventData> callback)
        {
            if (go == null || evt == string.Empty || callback == null)
                return;

            UIEvent uiEvt = go.GetComponent<UIEvent>();
            // Unlike AddEvent, no component is created here; without one there is nothing to
            // unsubscribe.
            if (uiEvt == null)
                return;

            switch (evt)
            {
                case UIEvent.BeginDrag:   uiEvt.BeginDragEvent -= callback;  break;
                case UIEvent.Drag:        uiEvt.DragEvent -= callback;       break;
                case UIEvent.EndDrag:     uiEvt.EndDragEvent -= callback;    break;
                case UIEvent.MouseClick:  uiEvt.MouseClickEvent -= callback; break;
                case UIEvent.MouseEnter:  uiEvt.MouseEnterEvent -= callback; break;
                case UIEvent.MouseExit:   uiEvt.MouseExitEvent -= callback;  break;
                case UIEvent.MouseDown:   uiEvt.MouseDownEvent -= callback;  break;
                case UIEvent.MouseUp:     uiEvt.MouseUpEvent -= callback;    break;
                case UIEvent.Drop:        uiEvt.DropEvent -= callback;     break;
                case UIEvent.Scroll:      uiEvt.ScrollEvent -= callback;     break;
            }
        }

        #endregion

        #region EventTrigger

        /// <summary>
        /// These overrides do not call the EventTrigger base methods, so entries set up in the
        /// inherited triggers list are not run for these events.
        /// </summary>
        public override void OnBeginDrag(PointerEventData eventData)
        {
            // An event with no subscribers is null and invoking it would throw, hence the check
            // before every call.
            if (BeginDragEvent != null)
                BeginDragEvent(eventData);
        }

        public override void OnDrag(PointerEventData eventData)
        {
            if (DragEvent != null)
                DragEvent(eventData);
        }

        public override void OnEndDrag(PointerEventData eventData)
        {
            if (EndDragEvent != null)
                EndDragEvent(eventData);
        }

        /// <summary>
        /// Unity raises a click only when press and release land on the same object, so a press
        /// that is released elsewhere gives MouseDown and MouseUp but no MouseClick.
        /// </summary>
        public override void OnPointerClick(PointerEventData eventData)
        {
            if (MouseClickEvent != null)
                MouseClickEvent(eventData);
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            if (MouseEnterEvent != null)
                MouseEnterEvent(eventData);
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            if (MouseExitEvent != null)
                MouseExitEvent(eventData);
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (MouseDownEvent != null)
                MouseDownEvent(eventData);
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            if (MouseUpEvent != null)
                MouseUpEvent(eventData);
        }

        public override void OnDrop(PointerEventData eventData)
        {
            if (DropEvent != null)
                DropEvent(eventData);
        }

        public override void OnScroll(PointerEventData eventData)
        {
            if (ScrollEvent != null)
                ScrollEvent(eventData);
        }

        #endregion
    }
}
