/*
 * Turns the children of this object into a radial pop-up menu that fans out from the centre and
 * collapses back. Awake collects each child RectTransform as an item, attaches a PopupMenuCallBack
 * to it, hides the menu, and adjusts the spread angle and radius to the item count. ShowMenu and
 * HideMenu give each item a start and end position and scale. They then run an iTween 0→1 value
 * tween that drives the callback's OnStart/OnUpdate/OnEnd. The doAnim flag blocks new show or hide
 * calls until ResetDoAnim runs `time` seconds later; if the menu was hidden, ResetDoAnim also
 * deactivates it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using UnityEngine.UI;
using Beebyte.Obfuscator;

namespace GallaTo
{
    /// <summary>
    /// 弹出菜单接口实现
    /// </summary>
    [Skip]
    public class PopupMenu : MonoBehaviour
    {
        /// <summary>
        /// Rebuilt in Awake from the children, so any list assigned in the inspector is replaced.
        /// </summary>
        public List<PopupParam> btnsList;
        private bool menuPopup;
        private bool doAnim;
        private RectTransform rectTrans;
        /// <summary>
        /// Square bounding area around the fan, set once in Awake from the adjusted radius.
        /// </summary>
        private Rect rectBody;
        /// <summary>
        /// Inspector defaults for the fan; Awake overwrites radius and angle when there are four or
        /// fewer items.
        /// </summary>
        public float radius = 80.0f;
        public float angle = 30.0f;
        public float time = 0.2f;

        public Rect RectBody
        {
            get { return rectBody; }
        }

        private void Awake()
        {
            btnsList = new List<PopupParam>();
            rectTrans = transform as RectTransform;
            for (int index = 0; index < transform.childCount; index++)
            {
                RectTransform childRect = transform.GetChild(index).GetComponent<RectTransform>();
                if (childRect)
                {
                    // When stype has this value, a child named "Billboard" is switched off and
                    // left out of the menu entirely.
                    if (childRect.name == "Billboard" && Dranonor.UserInfo.stype == "udcb_en")
                    {
                        childRect.gameObject.SetActive(false);
                        continue;
                    }
                    // Each item gets its own callback component, which receives the tween messages
                    // sent to its game object.
                    PopupMenuCallBack callBack = childRect.gameObject.AddComponent<PopupMenuCallBack>();
                    PopupParam pp = new PopupParam(childRect, callBack);
                    btnsList.Add(pp);
                }
            }
            // The menu starts hidden; ShowMenu reactivates it.
            gameObject.SetActive(false);

            //Automatic layout: calculate radius and angle of child pos-point ralative to parent
            float a = angle;
            float r = radius;
            // Fewer items get a wider gap and a shorter radius; five or more keep the inspector
            // values. Example with the defaults and two items: angle 30+60 = 90, radius 80-50 =
            // 30.
            switch (btnsList.Count)
            {
                case 1:
                    a = angle + 60;
                    r = radius - 60;
                    break;
                case 2:
                    a = angle + 60;
                    r = radius - 50;
                    break;
                case 3:
                    a = angle + 40;
                    r = radius - 40;
                    break;
                case 4:
                    a = angle + 20;
                    r = radius - 30;
                    break;
                default:
                    break;
            }
            angle = a;
            radius = r;
            // Example: defaults with three items give radius 40, so the body is 40*2+48 = 128
            // units square.
            rectBody = new Rect(0, 0, radius * 2 + 48, radius * 2 + 48);
        }

        void OnGUI()
        {
        }

        private void Update()
        {
        }

        public void ShowMenu()
        {
            // While a tween is running, both ShowMenu and HideMenu are ignored, so a show or hide
            // never starts on top of another.
            if (doAnim)
            {
                return;
            }
            menuPopup = true;
            ShowMenuItem();
            gameObject.SetActive(true);
            doAnim = true;
            // Invoke looks the method up by its string name, so renaming ResetDoAnim would
            // silently stop the flag from clearing.
            Invoke("ResetDoAnim", time);
        }

        public void HideMenu()
        {
            if (doAnim)
            {
                return;
            }
            // Unlike ShowMenu, the object stays active so the collapse can play; ResetDoAnim
            // deactivates it afterwards because menuPopup is now false.
            HideMenuItem();
            menuPopup = false;
            doAnim = true;
            Invoke("ResetDoAnim", time);
        }

        private void ShowMenuItem()
        {
            List<PopupParam> lst = this.btnsList;
            if (lst.Count == 0)
            {
                return;
            }
            float scale = 1.0f;
            for (int i = 0; i < lst.Count; i++)
            {
                // Every item is snapped to the centre at near-zero scale first, so the fan always
                // grows out from the middle.
                lst[i].trans.anchoredPosition = new Vector2(0.0f, 0.0f);
                lst[i].trans.localScale = new Vector3(0.01f, 0.01f, lst[i].trans.localScale.z);
                lst[i].trans.gameObject.SetActive(true);
            }
            float a = angle;
            float r = radius;
            // The first angle is chosen so the fan is centred on straight up. Example: 3 items, a
            // = 70, r = 40 → arg = -70, 0, 70. Sin gives x and cos gives y, so the positions are
            // about (-37.6, 13.7), (0, 40) and (37.6, 13.7).
            float arg = -((lst.Count / 2.0f) - 0.5f) * a;
            for (int i = 0; i < lst.Count; i++)
            {
                var rar = Mathf.Deg2Rad * arg;
                Vector2 dest = new Vector2(Mathf.Sin(rar) * r, Mathf.Cos(rar) * r);
                arg += a;
                lst[i].callback.SetAnimPos(Vector2.zero, dest);
                lst[i].callback.SetAnimScale(0.01f, 1f);
                // ValueTo tweens 0→1 over `time` seconds and sends the named messages to the
                // item's game object. PopupMenuCallBack must define OnStart, OnUpdate and OnEnd
                // under exactly these names.
                iTween.ValueTo(lst[i].trans.gameObject, iTween.Hash("from", 0f, "to", 1f,
                                                           "time", time, "delay", 0,
                                                           "looptype", iTween.LoopType.none,
                                                           "easetype", iTween.EaseType.easeInOutQuad,
                                                           "onstart", "OnStart",
                                                           "onupdate", "OnUpdate",
                                                           "oncomplete", "OnEnd"));
            }
        }

        private void HideMenuItem()
        {
            List<PopupParam> lst = this.btnsList;
            if (lst.Count == 0)
            {
                return;
            }
            for (int i = 0; i < lst.Count; i++)
            {
                Vector2 dest = Vector2.zero;
                // The collapse starts from wherever the item currently sits and ends at the centre
                // at near-zero scale.
                lst[i].callback.SetAnimPos(lst[i].trans.anchoredPosition, dest);
                lst[i].callback.SetAnimScale(1f, 0.01f);
                iTween.ValueTo(lst[i].trans.gameObject, iTween.Hash("from", 0f, "to", 1f,
                                                           "time", time, "delay", 0,
                                                           "looptype", iTween.LoopType.none,
                                                           "easetype", iTween.EaseType.easeInOutQuad,
                                                           "onstart", "OnStart",
                                                           "onupdate", "OnUpdate",
                                                           "oncomplete", "OnEnd"));
            }
        }

        [Skip]
        void ResetDoAnim()
        {
            // Clears the lock set by ShowMenu/HideMenu. If the last call was HideMenu, the whole
            // menu is deactivated only now, after the collapse has played.
            doAnim = false;
            if (!menuPopup)
            {
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Pairs an item's RectTransform with the callback that animates it.
        /// </summary>
        public class PopupParam
        {
            public RectTransform trans;
            public PopupMenuCallBack callback;

            public PopupParam(RectTransform rect, PopupMenuCallBack call)
            {
                trans = rect;
                callback = call;
            }
        }
    }
}
