/*
 * A FloorPlanMenu that only changes its menuTag to Preview_FloorPlan after base setup.
 */
using UnityEngine;
using UnityEngine.UI;
using Dranonor;

namespace QuameLor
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
