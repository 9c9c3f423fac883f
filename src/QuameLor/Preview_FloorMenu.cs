/*
 * A FloorMenu that only changes its menuTag to Preview_Floor after base setup.
 */
using UnityEngine;
using UnityEngine.UI;
using Dranonor;

namespace QuameLor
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
