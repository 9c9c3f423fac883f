using System;
using System.Collections.Generic;
using Jurassic.Library;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Turns presses of one mouse button (buttonId: 0 left, 1 right, 2 middle) into click, double
    /// click and delay click events on the EventManager. A click is a press and release within a
    /// few pixels that did not drag the camera; two clicks within DoubleClickTime are a double
    /// click; a click with no second one within that time is, once the time is up, a delay click.
    /// A click on an object (as the current level picks it) fires the "...Object" events with the
    /// object, the generic one (ClickObject...) and the one of the button (LeftClickObject...); a
    /// click on nothing fires the bare event of the button (LeftClick...).
    /// </summary>
    public class MouseEventSender : MonoBehaviour
    {
        public int buttonId = 0;

        private const float DoubleClickTime = 0.3f;
        private const float ClickPixels = 5f;

        private bool pressed;
        private Vector3 pressPos;
        private float lastClickTime = -1f;
        private BaseObject lastClickObj;
        private bool delayPending;

        void Update()
        {
            Vector3 mouse = Input.mousePosition;

            if (delayPending && Time.time - lastClickTime > DoubleClickTime)
            {
                delayPending = false;
                Fire(lastClickObj, ClickKind.Delay);
            }

            if (Input.GetMouseButtonDown(buttonId))
            {
                pressed = GUIManager.Instance == null || !GUIManager.Instance.IsMouseOverAny();
                pressPos = mouse;
            }
            if (!Input.GetMouseButtonUp(buttonId) || !pressed)
            {
                return;
            }
            pressed = false;
            if ((mouse - pressPos).magnitude > ClickPixels
                || (OrbitCamera.Instance != null && OrbitCamera.Instance.isControlling))
            {
                return;
            }

            BaseObject obj = PickObject();
            if (delayPending && Time.time - lastClickTime <= DoubleClickTime && obj == lastClickObj)
            {
                delayPending = false;
                lastClickTime = -1f;
                Fire(obj, ClickKind.Double);
                return;
            }
            Fire(obj, ClickKind.Single);
            lastClickTime = Time.time;
            lastClickObj = obj;
            delayPending = true;
        }

        private static BaseObject PickObject()
        {
            PickManager pm = PickManager.Instance;
            if (pm == null)
            {
                return null;
            }
            if (pm.RaycastResult != null)
            {
                ObjLevel level = LevelManager.Instance != null ? LevelManager.Instance.CurObjLevel : null;
                return level != null ? level.QueryPickObj(pm.RaycastResult[0].transform) : null;
            }
            if (pm.PickedPlacemark != null)
            {
                return pm.PickedPlacemark.GetHost();
            }
            return null;
        }

        private enum ClickKind
        {
            Single,
            Double,
            Delay,
        }

        private void Fire(BaseObject obj, ClickKind kind)
        {
            List<string> names = EventNames(buttonId, kind, obj != null);
            for (int i = 0; i < names.Count; i++)
            {
                EventManager.Instance.FireEvent(obj, names[i], null);
            }
        }

        private static List<string> EventNames(int button, ClickKind kind, bool onObject)
        {
            List<string> names = new List<string>();
            if (onObject)
            {
                names.Add(kind == ClickKind.Single ? EventType.ClickObject
                    : kind == ClickKind.Double ? EventType.DbClickObject : EventType.DelayClickObject);
                if (button == 0)
                {
                    names.Add(kind == ClickKind.Single ? EventType.LeftClickObject
                        : kind == ClickKind.Double ? EventType.LeftDbClickObject : EventType.LeftDelayClickObject);
                }
                else if (button == 1)
                {
                    names.Add(kind == ClickKind.Single ? EventType.RightClickObject
                        : kind == ClickKind.Double ? EventType.RightDbClickObject : EventType.RightDelayClickObject);
                }
            }
            else if (button == 0)
            {
                names.Add(kind == ClickKind.Single ? EventType.LeftClick
                    : kind == ClickKind.Double ? EventType.LeftDbClick : EventType.LeftDelayClick);
            }
            else if (button == 1)
            {
                names.Add(kind == ClickKind.Single ? EventType.RightClick
                    : kind == ClickKind.Double ? EventType.RightDbClick : EventType.RightDelayClick);
            }
            return names;
        }

        /// <summary>
        /// Lets the viewer's scripts receive the mouse events: for every event above a default
        /// handler is registered that calls the script's global function of the same name, when
        /// the script defines one, with the id of the clicked object (or null). The handler
        /// reports the event as not handled, so other handlers still run.
        /// </summary>
        public static void InitScriptEvent()
        {
            string[] names = new string[]
            {
                EventType.ClickObject, EventType.DbClickObject, EventType.DelayClickObject,
                EventType.LeftClickObject, EventType.LeftDbClickObject, EventType.LeftDelayClickObject,
                EventType.RightClickObject, EventType.RightDbClickObject, EventType.RightDelayClickObject,
                EventType.LeftClick, EventType.LeftDbClick, EventType.LeftDelayClick,
                EventType.RightClick, EventType.RightDbClick, EventType.RightDelayClick,
            };
            for (int i = 0; i < names.Length; i++)
            {
                RegisterScriptHandler(names[i]);
            }
        }

        /// <summary>
        /// Shared with KeyboardEventSender: registers, under "_default_", the handler
        /// "eventName/_script_" that forwards to the script function eventName.
        /// </summary>
        internal static void RegisterScriptHandler(string eventName)
        {
            string functionName = eventName;
            EventManager.Instance.RegConfig(ConfigManager.DefaultCondition, eventName + "/_script_",
                new Dictionary<string, object>()
                {
                    {"priority", 100},
                    {"func", new Func<object, EventParams, bool>((obj, eventParams) =>
                    {
                        CallScript(functionName, obj);
                        return false;
                    })},
                });
        }

        private static void CallScript(string functionName, object obj)
        {
            JSManager js = JSManager.Instance;
            if (js == null || js.engine == null || !js.engine.HasGlobalValue(functionName))
            {
                return;
            }
            FunctionInstance func = js.engine.GetGlobalValue(functionName) as FunctionInstance;
            if (func == null)
            {
                return;
            }
            object arg = null;
            BaseObject bo = obj as BaseObject;
            if (bo != null)
            {
                arg = bo.ID;
            }
            else if (obj is string)
            {
                arg = obj;
            }
            JSUtil.CallFunction(func, arg);
        }
    }
}
