/*
 * Preview-mode floor menu that only changes the menu tag.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace GallaTo
{
    public class Preview_FloorMenu : FloorMenu
    {
        protected override void Init()
        {
            base.Init();
            menuTag = "Preview_Floor";
        }
    }
}
