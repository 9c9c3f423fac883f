/*
 * Preview menu for a Placement. Show keeps the shown object as the placement while showing and
 * clears it when hiding. It logs an error when the object is not a Placement.
 */
using UnityEngine;
using UnityEngine.UI;
using Dranonor;

namespace QuameLor
{
    public class Preview_ItemMenu : BaseMenu
    {
        private Placement placement;
        protected override void Init()
        {
            base.Init();
            menuTag = "Preview_Item";
        }
        public override bool Show(bool show, BaseObject obj)
        {
            base.Show(show, obj);
            if (show)
            {
                placement = obj as Placement;
                if (placement == null)
                {
                    Debug.LogError("placement == null");
                }
            }
            else
            {
                placement = null;
            }
            return show;
        }
    }
}
