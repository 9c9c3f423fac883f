/*
 * Preview-mode context menu for a placed item. Show keeps the target as a Placement, logs an error
 * if the cast fails, and clears it on hide.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Dranonor;

namespace GallaTo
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
