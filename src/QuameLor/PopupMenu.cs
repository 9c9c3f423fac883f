/*
 * Fans a set of child buttons out from the menu's center on show and pulls them back on hide.
 * Awake turns each child RectTransform into a PopupParam with an added PopupMenuCallBack. It then
 * tightens angle and radius for small button counts and sizes RectBody. ShowMenu and HideMenu set
 * each callback's start and end values, then start an iTween value tween from 0 to 1 on every
 * button. iTween sends OnStart, OnUpdate and OnEnd to the button, where the callback does the
 * interpolation. The doAnim flag blocks a second call until ResetDoAnim runs one tween time later.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Dranonor;

namespace QuameLor
{
    /// <summary>
    /// 悬浮菜单
    /// </summary>
    [Beebyte.Obfuscator.Skip]
    public class PopupMenu : MonoBehaviour
    {
        /// <summary>
        /// Filled by Awake with one entry per child that has a RectTransform, in child order;
        /// anything assigned before Awake is replaced.
        /// </summary>
        public List<PopupParam> btnsList;            // 菜单按钮列表

        /// <summary>
        /// True after ShowMenu and false after HideMenu; ResetDoAnim reads it to decide whether to
        /// deactivate the whole menu.
        /// </summary>
        bool menuPopup;
        /// <summary>
        /// True while a show or hide tween runs; ShowMenu and HideMenu return at once while it is
        /// set, so a show cannot start on top of a running hide.
        /// </summary>
        bool doAnim;
        RectTransform rectTrans;
        Rect rectBody;
        public Rect RectBody { get { return rectBody; }}

        public float radius = 80;   // 菜单半径
        public float angle = 30;    // 按钮间角度
        public float time = 0.2f;   // 每个按钮移动和改变scale的时间
       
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

        void Awake()
        {
            btnsList = new List<PopupParam>();
            rectTrans = transform as RectTransform;

            for (int i = 0; i < transform.childCount; i++)
            {
                RectTransform rect = transform.GetChild(i).GetComponent<RectTransform>();
                if (rect)
                {
                    // A child named Billboard is hidden and left out of the list when
                    // UserInfo.stype equals the value tested below, so it takes no slot in the
                    // fan.
                    if (rect.name == "Billboard")
                    {
                        if(Dranonor.UserInfo.stype == "udcb_en")
                        {
                            rect.gameObject.SetActive(false);
                            continue;
                        }
                    }
                    PopupMenuCallBack call = rect.gameObject.AddComponent<PopupMenuCallBack>();
                    PopupParam param = new PopupParam(rect, call);
                    btnsList.Add(param);
                }                
            }

            // The menu starts hidden. Awake runs once, so the layout adjustment below is applied
            // to the inspector values only once.
            gameObject.SetActive(false);

            float combineAngle = angle;
            float combineRadius = radius;

            // Fewer buttons get a wider angle and a smaller radius. With the defaults 30 and 80,
            // three buttons give angle 70 and radius 40. Five or more buttons keep 30 and 80, and
            // zero buttons leave both unchanged.
            switch (btnsList.Count)
            {
                case 1:
                    combineAngle = angle + 60;
                    combineRadius = radius - 60;
                    break;
                case 2:
                    combineAngle = angle + 60;
                    combineRadius = radius - 50;
                    break;
                case 3:
                    combineAngle = angle + 40;
                    combineRadius = radius - 40;
                    break;
                case 4:
                    combineAngle = angle + 20;
                    combineRadius = radius - 30;
                    break;
                case 5:
                default:
                    break;
            }

            angle = combineAngle;
            radius = combineRadius;

            // A square that fits the fan: with radius 40 it is 40 * 2 + 48 = 128 on each side.
            rectBody = new Rect(0, 0, radius * 2 + 48, radius * 2 + 48);
        }

        void OnGUI()
        {
        }

        void Update()
        {

        }

        /// <summary>
        /// 菜单显示
        /// </summary>
        public void ShowMenu()
        {
            if (doAnim)
            {
                return;
            }
            menuPopup = true;

            ShowMenuItem();

            gameObject.SetActive(true);
            doAnim = true;
            // ResetDoAnim is called by name after the same time each button's tween takes.
            Invoke("ResetDoAnim", time);
        }

        /// <summary>
        /// 菜单隐藏
        /// </summary>
        public void HideMenu()
        {
            if (doAnim)
            {
                return;
            }
            HideMenuItem();

            // Cleared before ResetDoAnim runs, so that it deactivates the menu once the buttons
            // have shrunk back.
            menuPopup = false;
            doAnim = true;
            Invoke("ResetDoAnim", time);
        }

        private void ShowMenuItem()
        {
            List<PopupParam> list = btnsList;
            if (list.Count == 0)
            {
                return;
            }

            for (int i = 0; i < list.Count; i++)
            {
                // Each button is first snapped to the center at near-zero scale, keeping its z
                // scale, so it is hidden at the start point before the tween moves it.
                list[i].trans.anchoredPosition = new Vector2(0, 0);
                list[i].trans.localScale = new Vector3(0.01f, 0.01f, list[i].trans.localScale.z);
                list[i].trans.gameObject.SetActive(true);
            }

            float ang = angle;
            float rad = radius;
            // Angles are centered on 0, which points straight up because x uses sin and y uses
            // cos. Three buttons at angle 70 start at -(1.5 - 0.5) * 70 = -70, giving -70, 0 and
            // 70. Radius 40 then puts the middle button at (0, 40) and the right one near (37.6,
            // 13.7).
            float startAng = -(list.Count * 1.0f / 2 - 0.5f) * ang;
            for (int i = 0; i < list.Count; i++)
            {
                float calAng = Mathf.Deg2Rad * startAng;
                Vector2 newPos = new Vector2(Mathf.Sin(calAng) * rad, Mathf.Cos(calAng) * rad);
                startAng += ang;

                // Start and end values must be set before the tween begins, because the callback's
                // OnUpdate lerps between them with the tween's 0 to 1 value.
                list[i].callback.SetAnimPos(Vector2.zero, newPos);
                list[i].callback.SetAnimScale(0.01f, 1.0f);
                // With no target given, iTween sends these callbacks by name to the button's own
                // GameObject, where PopupMenuCallBack receives them.
                iTween.ValueTo(list[i].trans.gameObject, iTween.Hash(
                        "from", 0.0f,
                        "to", 1.0f,
                        "time", time,
                        "delay", 0,
                        "looptype", iTween.LoopType.none,
                        "easetype", iTween.EaseType.easeInOutQuad,
                        "onstart", "OnStart",
                        "onupdate", "OnUpdate",
                        "oncomplete", "OnEnd"));
            }
        }

        private void HideMenuItem()
        {
            List<PopupParam> list = btnsList;
            if (list.Count == 0)
            {
                return;
            }

            for (int i = 0; i < list.Count; i++)
            {
                // Shrinking starts from wherever each button is now and ends at the center with
                // scale 0.01.
                Vector2 target = Vector2.zero;
                list[i].callback.SetAnimPos(list[i].trans.anchoredPosition, target);
                list[i].callback.SetAnimScale(1, 0.01f);
                iTween.ValueTo(list[i].trans.gameObject, iTween.Hash(
                        "from", 0.0f,
                        "to", 1.0f,
                        "time", time,
                        "delay", 0,
                        "looptype", iTween.LoopType.none,
                        "easetype", iTween.EaseType.easeInOutQuad,
                        "onstart", "OnStart",
                        "onupdate", "OnUpdate",
                        "oncomplete", "OnEnd"));
            }
        }

        [Beebyte.Obfuscator.Skip]
        void ResetDoAnim()
        {
            doAnim = false;

            if (!menuPopup)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
