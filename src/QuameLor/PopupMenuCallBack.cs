/*
 * Holds one popup button's start and end position and scale, and applies them as iTween drives a
 * value from 0 to 1. PopupMenu sets the endpoints through SetAnimPos and SetAnimScale. OnStart,
 * OnUpdate and OnEnd then arrive as messages from the tween. They turn the button's interaction
 * and tooltip off during the motion and back on after it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Dranonor;
using UnityEngine.UI;

namespace QuameLor
{
    [Beebyte.Obfuscator.Skip]
    public class PopupMenuCallBack : MonoBehaviour
    {
        RectTransform rectTrans;
        Selectable sel;
        TooltipTrigger trigger;
        public Vector2 srcPos;
        public Vector2 destPos;
        public float srcScl;
        public float destScl;

        void Awake()
        {
            rectTrans = transform as RectTransform;
            sel = gameObject.GetComponent<Selectable>();
            // OnStart and OnEnd skip the Selectable when there is none, but use the TooltipTrigger
            // directly.
            trigger = gameObject.GetComponent<TooltipTrigger>();
        }

        void OnMoveUpdate(Vector2 curPos)
        {
            rectTrans.anchoredPosition = curPos;
        }

        void OnScaleUpdate(float scale)
        {
            rectTrans.localScale = new Vector3(scale, scale, 1);
        }

        void OnMoveComplete()
        {

        }

        public void SetAnimPos(Vector2 src, Vector2 dest)
        {
            srcPos = src;
            destPos = dest;
        }

        public void SetAnimScale(float src, float dest)
        {
            srcScl = src;
            destScl = dest;
        }

        void OnStart()
        {
            if (sel)
            {
                sel.interactable = false;
            }
            trigger.enabled = false;
        }

        void OnUpdate(float scl)
        {
            // Both lerps clamp t to 0..1. At t = 0.5 on show, the button sits halfway out at scale
            // 0.01 + 0.99 * 0.5 = 0.505, and its z scale is kept.
            rectTrans.anchoredPosition = Vector2.Lerp(srcPos, destPos, scl);
            float scale = Mathf.Lerp(srcScl, destScl, scl);
            rectTrans.localScale = new Vector3(scale, scale, rectTrans.localScale.z);
        }

        void OnEnd()
        {
            if (sel)
            {
                sel.interactable = true;
            }
            trigger.enabled = true;
        }
    }
}
