/*
 * Edits a model wall's decorate parameters from a property panel. SetTarget swaps a side or
 * section for its parent wall and caches that wall's parameter object. The height setter writes to
 * it and hands it back through SetWallParam, which reapplies it and resyncs doors, windows and
 * corner walls.
 */
using UnityEngine;

using Dranonor;
namespace QuameLor{
	/// <summary>
	/// 模型墙的属性设置
	/// </summary>
	public partial class PrefabWallProp :ObjectProp
	{
		Wall target;
		public string Title = "模型墙属性设置";

		//墙面拼接参数
		WallDecorateParam smParam;

		public PrefabWallProp(Wall wall)
		{
			SetTarget(wall);
		}
		public void SetTarget(Wall wall)
		{
			target = wall;
			if(target == null) return;
			// A side or section edits its parent wall here too.
			if(wall.ClsID == ObjCls.WALLSIDE || wall.ClsID == ObjCls.WALLSECTION) target = wall.ParentObject as Wall;
			smParam = target.GetDecorateParam();
		}

		[Prop("墙体高度 ")]
		public float WallHeight
		{
			get
			{
				return this.smParam.Height;
			}
			set
			{
				// Changes within 1e-05 of the current height are ignored, so re-entering the same
				// value triggers no rebuild.
				if(!Util.FloatEqual(this.smParam.Height, value, 1e-05f))
				{
					this.smParam.Height = value;
					SetWallParam(this.smParam);
				}
			}
		}

		private void SetWallParam(WallDecorateParam param)
		{
			target.SetWallDecorateParam(param);

			//相连墙与门窗进行信息同步
			target.BuildAboutDoorOrWinsInfo();
			target.RefreshDoorOrWinPos();
			target.StartCorner.ReBuildAllWalls();
			target.EndCorner.ReBuildAllWalls();
		}
	}//class
}
