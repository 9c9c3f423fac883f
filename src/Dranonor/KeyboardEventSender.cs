using System;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Fires "KeyDown" and "KeyUp" on the EventManager for every key pressed or released, with the
    /// key's name (KeyCode) as the event's object, so a handler can be registered for one key (the
    /// key name as condition) or for all ("_default_"). Keys typed into a text field are not sent.
    /// </summary>
    public class KeyboardEventSender : MonoBehaviour
    {
        public const string KeyDownEvent = "KeyDown";
        public const string KeyUpEvent = "KeyUp";

        private static KeyCode[] keys;

        void Update()
        {
            if (!Input.anyKey && !Input.anyKeyDown)
            {
                // Releases can still happen in a frame where no key is held any more.
                if (!anyHeld)
                {
                    return;
                }
            }
            if (GUIManager.Instance != null && GUIManager.Instance.IsInputingText())
            {
                anyHeld = Input.anyKey;
                return;
            }
            if (keys == null)
            {
                keys = (KeyCode[])Enum.GetValues(typeof(KeyCode));
            }
            for (int i = 0; i < keys.Length; i++)
            {
                KeyCode key = keys[i];
                // Mouse buttons are MouseEventSender's.
                if (key >= KeyCode.Mouse0 && key <= KeyCode.Mouse6)
                {
                    continue;
                }
                if (Input.GetKeyDown(key))
                {
                    EventManager.Instance.FireEvent(key.ToString(), KeyDownEvent, null);
                }
                if (Input.GetKeyUp(key))
                {
                    EventManager.Instance.FireEvent(key.ToString(), KeyUpEvent, null);
                }
            }
            anyHeld = Input.anyKey;
        }

        private bool anyHeld;

        /// <summary>
        /// Lets the viewer's scripts receive the key events: the script's global functions
        /// "KeyDown" and "KeyUp", when defined, are called with the key name.
        /// </summary>
        public static void InitScriptEvent()
        {
            MouseEventSender.RegisterScriptHandler(KeyDownEvent);
            MouseEventSender.RegisterScriptHandler(KeyUpEvent);
        }
    }
}
