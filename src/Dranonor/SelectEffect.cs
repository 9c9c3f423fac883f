using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// 选中效果. The base effect only marks the object as selected, with the colour it was
    /// selected in; subclasses (HighlightSelectEffect) also show it.
    /// </summary>
    public class SelectEffect
    {
        protected GameObject selectedObject;
        protected Color selectColor = Color.white;

        public bool IsSelected
        {
            get { return selectedObject != null; }
        }

        public virtual void Select(GameObject go, Color selColor)
        {
            selectedObject = go;
            selectColor = selColor;
        }

        public virtual void Deselect(GameObject go)
        {
            if (selectedObject == go)
            {
                selectedObject = null;
            }
        }

        /// <summary>
        /// Called when the selected object's materials were replaced, so an effect that works on
        /// them can read them again.
        /// </summary>
        public virtual void ResestMaterial()
        {
        }
    }
}
