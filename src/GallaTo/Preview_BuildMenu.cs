/*
 * Context menu for a building in preview mode. Show keeps the target as a Building, and the enter
 * action asks LevelManager to switch the view level to that building.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Dranonor;

namespace GallaTo
{
    public class Preview_BuildMenu : BaseMenu
    {
        private Building building;

        protected override void Init()
        {
            base.Init();
            menuTag = "Preview_Build";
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

        public void OnBuildingEnter()
        {
            // If Show received an object that is not a Building, building is null here.
            LevelManager.Instance.ChangeObjLevel(building);
        }

    }
}
