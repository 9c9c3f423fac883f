/*
 * Edits a straight wall's decorate parameters from a property panel. SetTarget swaps a side or
 * section for its parent wall and caches its parameters. Each setter changes one field of smParam
 * and ignores changes under 1e-05. It then passes the whole object to SetWallParam, which applies
 * it and resyncs doors, windows and the walls at both corners.
 */
using UnityEngine;

using Dranonor;

namespace QuameLor{
	/// <summary>
	/// STraight 直线墙的属性设置
	/// </summary>
	public partial class WallProp :ObjectProp
	{
		//墙面拼接参数
		StraightWallDecorateParam smParam;

		public WallProp(Wall wall)
		{
			SetTarget(wall);
		}
		public void SetTarget(Wall wall)
		{
			target = wall;
			if(target == null) return;
			if(wall.ClsID == ObjCls.WALLSIDE || wall.ClsID == ObjCls.WALLSECTION) target = wall.ParentObject as Wall;
			
			WallDecorateParam param = target.GetDecorateParam();
			// The as cast leaves smParam null when the wall's parameters are not the straight
			// kind.
			this.smParam = param as StraightWallDecorateParam;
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
				if(!Util.FloatEqual(this.smParam.Height, value, 1e-05f))
				{
					this.smParam.Height = value;
					SetWallParam(this.smParam);
				}
			}
		}

		[Prop("墙体宽度 ")]
		public float WallWidth
		{
			get
			{
				return this.smParam.Thick;
			}
			set
			{
				if(!Util.FloatEqual(this.smParam.Thick, value, 1e-05f))
				{
					this.smParam.Thick = value;
					SetWallParam(this.smParam);
				}
			}
		}

		[Prop("水平倾斜")]
		public float HLean
		{
			get
			{
				return this.smParam.LocalTopOffSet.x;
			}
			set
			{
				if(!Util.FloatEqual(this.smParam.LocalTopOffSet.x, value, 1e-05f))
				{
					this.smParam.LocalTopOffSet.x = value;
					SetWallParam(this.smParam);
				}
			}
		}

		[Prop("垂直倾斜")]
		public float VLean
		{
			get
			{
				return this.smParam.LocalTopOffSet.z;
			}
			set
			{
				if(!Util.FloatEqual(this.smParam.LocalTopOffSet.z, value, 1e-05f))
				{
					this.smParam.LocalTopOffSet.z = value;
					SetWallParam(this.smParam);
				}
			}
		}

		[Prop("材质宽度 ")]
		public float MatHeight
		{
			get
			{
				return smParam.UVMultiple[0];
			}
			set
			{
				if(!Util.FloatEqual(this.smParam.UVMultiple[0], value, 1e-05f))
				{
					this.smParam.UVMultiple[0] = value;
					SetWallParam(this.smParam);
				}
			}
		}
		[Prop("材质高度 ")]
		public float MatWidth
		{
			get
			{
				return smParam.UVMultiple[1];
			}
			set
			{
				if(!Util.FloatEqual(this.smParam.UVMultiple[1], value, 1e-05f))
				{
					this.smParam.UVMultiple[1] = value;
					SetWallParam(this.smParam);
				}
			}
		}

		/// <summary>
		/// A button of the slope row: 0 front, 1 back, 2 left, 3 right. The wall's top leans that
		/// way by as much as it leant before, or by the wall's thickness when it stood upright;
		/// front and back are across the wall (z of the top offset), left and right along it (x).
		/// </summary>
		void ClickHandler(int index)
		{
			if(this.smParam == null) return;
			Vector3 lean = this.smParam.LocalTopOffSet;
			// This is the size of the horizontal lean. A top offset of (3, y, 4) gives 5, so index
			// 2 sets x = -5 and z = 0: the lean keeps its size but changes direction, and y stays
			// as it was.
			float amount = Mathf.Sqrt(lean.x * lean.x + lean.z * lean.z);
			if(amount < 1e-05f) amount = this.smParam.Thick;
			switch(index)
			{
				case 0: lean.x = 0; lean.z = amount; break;
				case 1: lean.x = 0; lean.z = -amount; break;
				case 2: lean.x = -amount; lean.z = 0; break;
				case 3: lean.x = amount; lean.z = 0; break;
				// Any other index returns before anything is written, so the wall is not rebuilt.
				default: return;
			}
			// Vector3 is a struct, so the edited copy must be written back before the rebuild.
			this.smParam.LocalTopOffSet = lean;
			SetWallParam(this.smParam);
		}

		private void SetWallParam(WallDecorateParam param)
		{
			// The parameters are applied first. Door and window info is then rebuilt and
			// repositioned against them, and finally all walls at the start and end corners are
			// rebuilt.
			target.SetWallDecorateParam(param);

			//相连墙与门窗进行信息同步
			target.BuildAboutDoorOrWinsInfo();
			target.RefreshDoorOrWinPos();
			target.StartCorner.ReBuildAllWalls();
			target.EndCorner.ReBuildAllWalls();
		}
	}//class
}
