/*
 * Preview menu for a Building. Show keeps the shown object as the building, or null with a log
 * when it is not one. OnBuildingEnter hands the building to LevelManager.ChangeObjLevel.
 */
using UnityEngine;
using UnityEngine.UI;
using Dranonor;

namespace QuameLor
{
    public class Preview_BuildMenu : BaseMenu
    {
        Building building;
        protected override void Init()
        {
            base.Init();
            menuTag = "Preview_Build";
        }
        public void OnBuildingEnter()
        {
            // Passes null when the last shown object was not a Building or the menu was hidden.
            LevelManager.Instance.ChangeObjLevel(building);
        }
        public override bool Show(bool show, BaseObject obj)
        {
            base.Show(show, obj);
            if (show)
            {
                building = obj as Building;
                if (building == null)
                {
                    Debug.Log("builing == null");
                }
            }
            else
            {
                building = null;
            }
            return show;
        }
    }
}
