/*
 * Animates one pop-up menu item. PopupMenu stores the start and end position and scale through
 * SetAnimPos/SetAnimScale. The iTween messages then drive it: OnStart disables the item's
 * Selectable and tooltip trigger, OnUpdate interpolates towards the targets, and OnEnd turns both
 * back on.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Beebyte.Obfuscator;

namespace GallaTo
{
    [Skip]
    public class PopupMenuCallBack : MonoBehaviour
    {
        private RectTransform rectTrans;
        private Selectable sel;
        /// <summary>
        /// Looked up in Awake; OnStart and OnEnd switch it off and on.
        /// </summary>
        private Dranonor.TooltipTrigger trigger;
        public Vector2 srcPos;
        public Vector2 destPos;
        public float srcScl;
        public float destScl;

        private void Awake()
        {
            rectTrans = transform as RectTransform;
            sel = gameObject.GetComponent<Selectable>();
            trigger = gameObject.GetComponent<Dranonor.TooltipTrigger>();
        }

        private void OnMoveUpdate(Vector2 curPos)
        {
            rectTrans.anchoredPosition = curPos;
        }

        private void OnScaleUpdate(float scale)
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

        /// <summary>
        /// Blocks clicks and tooltips on the item while it is moving.
        /// </summary>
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
            // scl runs from 0 to 1 under the ease curve. Example: at scl = 0.5 during a show, the
            // item sits halfway to its fan position and the scale is Lerp(0.01, 1, 0.5) = 0.505.
            // The z scale is kept as is.
            rectTrans.anchoredPosition = Vector2.Lerp(srcPos, destPos, scl);
            float f = Mathf.Lerp(srcScl, destScl, scl);
            rectTrans.localScale = new Vector3(f, f, rectTrans.localScale.z);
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
