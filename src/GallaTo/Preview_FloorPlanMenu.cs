/*
 * Preview-mode floor-plan menu that only changes the menu tag.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace GallaTo
{
    public class Preview_FloorPlanMenu : FloorPlanMenu
    {
        protected override void Init()
        {
            base.Init();
            menuTag = "Preview_FloorPlan";
        }
    }
}
