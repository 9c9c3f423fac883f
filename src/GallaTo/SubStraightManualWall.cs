/*
 * A straight manual wall that lives inside a parent Wall. It registers in the parent's subWallList
 * under subWallRoot and forwards selection to the parent. On Clear it detaches from both corners
 * and destroys any corner left with no counted walls. Its select cube uses the wall's thickness
 * and Suspend, and 3D switching applies only while the wall is shown.
 */
using Dranonor;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

namespace GallaTo
{
    public class SubStraightManualWall : StraightManualWall
	{
		public SubStraightManualWall():base()
		{
		}

		public override string Cls
		{
			get{ return "SubStraightManualWall";}
		}
		
		public override int ClsID
		{
			get{ return ObjectFactory.CLSID_SUBSTRAIGHTMANUALWALL;}
		}

        public override void Build()
        {
			BaseBuild();
            // A zero length stops right after BaseBuild. No mesh, material, select cube or
            // visibility update is produced, and BuildAfterCallback is not raised.
            if (Length == 0)
            {
				return;
            }
            FillMesh();
            InitMaterial();
            CalSelectCubeInfo();
			ShowWithSaveStatus(IsShowStatus);
			BuildAfterCallback();
        }

        public override void CalSelectCubeInfo()
        {
            // Depth is 1.2 times Thick, e.g. 0.2 becomes 0.24; length and height match the wall.
            mSelectCube.transform.localScale = new Vector3(Length, Height, Thick * 1.2f);

            Vector3 dir = Vector3.Cross(GetDirection(), Vector3.up);
            dir.Normalize();

            Quaternion rotate = Quaternion.identity;
            if (!dir.Equals(Vector3.zero))
            {
                rotate = Quaternion.LookRotation(dir, Vector3.up);
            }

            mSelectCube.transform.localRotation = rotate;

			Vector3 offset = GetCenter();
			// Suspend lifts the centre with the wall: Height 2 and Suspend 0.5 on a parent at y 0
			// give 1.5.
			offset.y = Height / 2 + ParentObject.transform.position.y + Suspend;
            mSelectCube.transform.position = offset;
        }
        
        protected override void _Switch3D(bool flag)
        {
                // A hidden wall stays as it is; Enable runs only while the wall is shown.
                if (!isShown)
                {
                    return;
                }
            Enable(flag);
        }
		protected override void NotifyParentChanged()
        {
            // parentObject must be a Wall, because it serves both as the registry and as the
            // transform parent.
            Wall wall = parentObject as Wall;
			wall.subWallList.Add(this);
			transform.parent = wall.subWallRoot;
			Util.KeepLocalYAxisIsZero(gameObject);
            {
                for (BaseObject p = parentObject; p != null; p = p.ParentObject)
                {
                    BaseObject floor = p.GetComponent<BaseObject>();
                    FloorPlan plan = Util.GetFloorPlan(floor) as FloorPlan;
                    if (plan != null)
                    {
                        break;
                    }
                }
            }
        }

        public override void Clear()
        {
			ClearBeforeCallback();
            // Walls omits sub prefab and sub straight walls, so a corner is destroyed once no
            // other kind of wall remains on it.
            if (StartCorner)
            {
                StartCorner.RemoveWall(this);
                if (StartCorner.Walls.Count == 0)
                {
                    ObjectManager.Instance.DestroyObject(StartCorner);
                }
            }

            if (EndCorner)
            {
                EndCorner.RemoveWall(this);
                if (EndCorner.Walls.Count == 0)
                {
                    ObjectManager.Instance.DestroyObject(EndCorner);
                }
            }
			
			Wall wall = parentObject as Wall;
			wall.subWallList.Remove(this);
        	transform.parent = null;
        }
        
        public override void OnSelect()
        {
            parentObject.OnSelect();
        }
        
        public override void OnDeselect()
        {
            parentObject.OnDeselect();
        }
    }
}
