using UnityEngine;
using Dranonor;

namespace GallaTo
{
    /// <summary>
    /// The editor's menu for a wall. It shows beside the point of the wall that was clicked and
    /// keeps that point as a fraction of the wall's length and a height, so that MiniMenu can put
    /// the menu back on the wall (GetBuffPos) after the wall has been changed.
    /// </summary>
    [Beebyte.Obfuscator.Skip]
    public class WallMenu : BaseMenu
    {
        Wall wall;

        /// <summary>
        /// x: the clicked point's distance along the wall from the start corner over the wall's
        /// length; y: its world height.
        /// </summary>
        Vector3 offsetPos = Vector3.zero;

        protected override void Init()
        {
            base.Init();
            menuTag = "Wall";
        }

        public override bool Show(bool show, BaseObject obj)
        {
            base.Show(show, obj);
            if (show)
            {
                wall = obj as Wall;
                // A wall's side or section stands for the wall it belongs to.
                if (wall != null && (wall.ClsID == ObjectFactory.CLSID_SUBPREFABWALL || wall.ClsID == ObjectFactory.CLSID_SUBSTRAIGHTMANUALWALL))
                {
                    wall = wall.ParentObject as Wall;
                }
            }
            else
            {
                wall = null;
            }
            return show;
        }

        public override Vector3 GetWorldPos()
        {
            if (wall == null || wall.StartCorner == null || wall.EndCorner == null || wall.Length <= 0)
            {
                return base.GetWorldPos();
            }
            Vector3 clickPos = GetClickPos(wall.GetCenter());
            Vector3 start = wall.StartCorner.transform.position;
            Vector3 dir = (wall.EndCorner.transform.position - start).normalized;
            offsetPos = new Vector3(Vector3.Dot(clickPos - start, dir) / wall.Length, clickPos.y, 0f);
            return clickPos;
        }

        /// <summary>
        /// The point kept by GetWorldPos, on the wall as its corners stand now: for 0.25 on a wall
        /// now 6 long, 1.5 from the start corner, at the kept height.
        /// </summary>
        public Vector3 GetBuffPos()
        {
            if (wall == null || wall.StartCorner == null || wall.EndCorner == null)
            {
                return base.GetWorldPos();
            }
            Vector3 start = wall.StartCorner.transform.position;
            Vector3 end = wall.EndCorner.transform.position;
            Vector3 p = start + (end - start).normalized * offsetPos.x * wall.Length;
            p.y = offsetPos.y;
            return p;
        }
    }
}
