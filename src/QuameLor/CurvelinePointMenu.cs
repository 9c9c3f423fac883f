/*
 * Right-click menu for a single curve-line control point. Show binds the picked CurveLinePoint,
 * the menu is placed at that point, and OnDelete removes it through the command manager.
 */
using UnityEngine;
using UnityEngine.UI;
using Dranonor;
using QuameLor;
using QuameLor.Deploy;

namespace QuameLor
{
    public class CurvelinePointMenu : BaseMenu
    {
        protected CurveLinePoint clPoint = null;
        protected override void Init()
        {
            base.Init();
            menuTag = "CurveLinePoint";
        }

        public override bool CheckType(BaseObject bo)
        {
            return bo.TagString == "CurveLinePoint";
        }

        public override bool Show(bool show, BaseObject obj)
        {
            base.Show(show, obj);
            // Also stores the flag in the inherited show field.
            this.show = show;
            if (show)
            {
                clPoint = obj as CurveLinePoint;
                if (clPoint == null)
                {
                    Debug.LogError("curvelinePoint == null");
                }
            }
            else
            {
                clPoint = null;
            }
            return show;
        }
        public override Vector3 GetWorldPos()
        {
            if (clPoint == null)
            {
                return base.GetWorldPos();
            }
            return clPoint.GetPosition();
        }

        public void OnDelete()
        {
            if (clPoint != null)
            {
                CurveLine line = clPoint.ParentObject as CurveLine;
                // The selection is cleared before either command runs.
                Selector.Instance.ClearSelection();
                // Deleting a point from a two-vertex line destroys the whole line; with three or
                // more vertices only the point is removed.
                if (line.Vertices.Count == 2)
                {
                    CommandManager.Instance.Execute(new CmdDestoryCurveLine(line));
                }
                else
                {
                    CommandManager.Instance.Execute(new CmdDelCurveLinePoint(clPoint));
                }
            }
        }
    }
}
