/*
 * Defines JSON-driven scene commands. Each FromJson reads optional keys into fields, and Execute
 * resolves its target, usually by id through FindObject, then changes floor plans, buildings,
 * doors and windows, cameras or pipe lines. The transparency commands find or create modifiers in
 * ModifierManager, named by a base name plus "_" plus the floor plan ID. A Reset command therefore
 * rebuilds the same name to find and clear what a Set command created for that plan. The
 * building-level and world-level collider commands construct and run the floor-plan collider
 * command once per plan.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Dranonor;

using LitJson;
using Vectrosity;

namespace QuameLor
{
	//开启/关闭构建空间内已打开门窗的碰撞盒
	public class CmdEnableOpenedDoorOrWinColliderInFloorPlan : ObjectCommand
	{
		/// <summary>
		/// Execute applies this value and UnExecute applies its negation. It stays true unless the
		/// constructor or an "enable" key sets it.
		/// </summary>
		bool enable=true;
		public CmdEnableOpenedDoorOrWinColliderInFloorPlan()
		{
		}
		public CmdEnableOpenedDoorOrWinColliderInFloorPlan(string objId,bool e)
		{
			id = objId;
			enable = e;
		}

		public override void Execute()
		{
			BaseObject obj = FindObject();
			// Only floor plans are handled. A missing object or any other type leaves every
			// collider unchanged.
			if(obj!=null && obj.ClsID == ModelType.FLOOR_PLAN)
			{
				FloorPlan fp = obj as FloorPlan;
				List<DoorOrWindow> dows = fp.doorOrWindowList;
				for(int i=0;i<dows.Count;i++)
				{
					DoorOrWindow dow = dows[i];
					// Closed doors and windows are skipped, so their collision flag keeps whatever
					// value it had.
					if(!dow.IsClosed)
					{
						dow.EnableCollide = enable;
					}
				}
			}
		}
		
		public override void UnExecute()
		{
			BaseObject obj = FindObject();
			if(obj!=null && obj.ClsID == ModelType.FLOOR_PLAN)
			{
				FloorPlan fp = obj as FloorPlan;
				List<DoorOrWindow> dows = fp.doorOrWindowList;
				for(int i=0;i<dows.Count;i++)
				{
					DoorOrWindow dow = dows[i];
					if(!dow.IsClosed)
					{
						// Undo writes the negated flag rather than a saved earlier value, and
						// again touches only items that are open at undo time.
						dow.EnableCollide = !enable;
					}
				}
			}
		}

		public override void FromJson (JsonData jsonData)
		{
			base.FromJson (jsonData);
			if(jsonData.ContainsKey("enable"))
			{
				// bool.Parse accepts "true" or "false" in any letter case. Any other text throws
				// FormatException.
				enable = bool.Parse(jsonData["enable"].ToString());
			}
		}
	}

	/// <summary>
	/// 执行开门/开窗命令
	/// </summary>
	public class CmdOpenDoorOrWin : ObjectCommand
	{
		public CmdOpenDoorOrWin()
		{
		}

		public override void Execute()
		{
			BaseObject obj = FindObject();
			if(obj==null)
			{
				return;
			}
			
			DoorOrWindow dow = obj as DoorOrWindow;
			// The id is expected to name a DoorOrWindow. Open is called only when it is closed, so
			// running the command twice has no further effect.
			if(dow.IsClosed)
			{
				dow.Open();
			}
		}

		public override void FromJson (JsonData jsonData)
		{
			base.FromJson (jsonData);			
		}
	}

	/// <summary>
	/// 执行关门/关窗命令
	/// </summary>
	public class CmdCloseDoorOrWin : ObjectCommand
	{
		public CmdCloseDoorOrWin()
		{
		}
		
		public override void Execute()
		{
			BaseObject obj = FindObject();
			if(obj==null)
			{
				return;
			}
			
			DoorOrWindow dow = obj as DoorOrWindow;
			// Close runs only on an open item, so repeating the command on a closed door or window
			// changes nothing.
			if(!dow.IsClosed)
			{
				dow.Close();
			}
		}
		
		public override void FromJson (JsonData jsonData)
		{
			base.FromJson (jsonData);			
		}
	}

	//设置行走速度
	public class CmdSetCameraSpeed : ObjectCommand
	{
		/// <summary>
		/// -1 means the speed was not given. Execute applies only values of zero or more, so a
		/// speed of 0 is accepted.
		/// </summary>
		float runSpeed = -1;
		float walkSpeed = -1;
		float camSpeed = -1;
		public CmdSetCameraSpeed()
		{
		}
		public override void Execute()
		{
			base.Execute ();
			// Each speed also requires its singleton to exist; a missing controller skips that
			// speed silently.
			if(runSpeed>=0 && FPSCtrlState.Instance!=null)
			{
				FPSCtrlState.Instance.SetRunSpeed(runSpeed);
			}
			if(walkSpeed>=0 && FPSCtrlState.Instance!=null)
			{
				FPSCtrlState.Instance.SetWalkSpeed(walkSpeed);
			}
			if(camSpeed>=0 && OrbitCamera.Instance!=null)
			{
				// One scalar fills all three axes; for example, "cam": 2 gives a movement speed of
				// (2, 2, 2).
				OrbitCamera.Instance.movSpeed = new Vector3(camSpeed,camSpeed,camSpeed);
			}
		}
		
		public override void FromJson (JsonData jsonData)
		{
			base.FromJson (jsonData);
			// These are reset before parsing so that a key missing from this JSON does not reuse a
			// speed from an earlier FromJson call.
			runSpeed = -1;
			walkSpeed = -1;
			camSpeed = -1;
			if(jsonData.ContainsKey("run"))
			{
				runSpeed = float.Parse(jsonData["run"].ToString());
			}
			
			if(jsonData.ContainsKey("walk"))
			{
				walkSpeed = float.Parse(jsonData["walk"].ToString());
			}

			if(jsonData.ContainsKey("cam"))
			{
				camSpeed = float.Parse(jsonData["cam"].ToString());
			}
		}
	}

	/// <summary>
	/// 获取楼层建筑面积
	/// </summary>
	public class CmdGetFloorPlanArea : ObjectCommand
	{
		/// <summary>
		/// Zero-based indices into the building's planList, filled only by FromJson.
		/// </summary>
		List<int> floorList = new List<int>();
		public CmdGetFloorPlanArea()
		{
		}

		public override void Execute()
		{
			List<BaseObject> objs = FindObjects();
			if(objs==null || objs.Count==0)
			{
				Debug.Log("未找到指定对象");
				return;
			}
			// Only the first found object is used, and it must be a Building.
			Building bd = objs[0] as Building;
			if(bd==null)
			{
				Debug.Log("指定对象不是建筑");
				return;
			}
            double ret = 0;
			for(int i=0;i<floorList.Count;i++)
			{
				int fid = floorList[i];
				// Out-of-range indices are skipped and duplicates are counted again. For example,
				// floors [0, 0, 5] on a two-floor building add plan 0's area twice and ignore 5.
				if(fid>=0 && fid<bd.planList.Count)
				{
					ret+=bd.planList[fid].GetArea();
				}
			}
			// The total is only written to the log; nothing is returned or stored.
			Debug.Log("area: "+ret);
		}
		
		public override void UnExecute()
		{
		}

		public override void FromJson (JsonData jsonData)
		{
			base.FromJson (jsonData);
			floorList.Clear();
			if(jsonData.ContainsKey("floors"))
			{
				JsonData floors = jsonData["floors"];
				for(int i=0;i<floors.Count;i++)
				{
					int n = 0;
					// Entries that are not integers or are negative are dropped here, so Execute
					// only needs the upper-bound check.
					if(Int32.TryParse(floors[i].ToString(),out n) && n>=0)
					{
						floorList.Add(n);
					}
				}
			}
		}
	}

	/// <summary>
	/// 设置楼层透明度
    /// 目前，构建空间的透明度设置有三种：
    /// 1)对构建空间内的物件设置MaterialModifer
    /// 2)对构建空间内的房间设置RoomTransparencyModifer
    /// 3)对构建空间设置CombineObjModifer
    /// 如果构建空间内的物件形状不规则，可能需要同时使用这三种方法进行透明处理
	/// </summary>
	public class CmdSetFloorPlanTransparent : ObjectCommand
	{
		float transparency = 0.3f;
		/// <summary>
		/// Base names of the three modifiers. Execute appends "_" and the plan ID, and the reset
		/// commands must build the same names to find them.
		/// </summary>
		string matModifyName = "setPlanTransparent";
		string roomModifyName = "roomSetPlanTransparent";
		string combineModifyName = "combineSetTransparent";
		List<string> ignoreObjList = new List<string>();
		/// <summary>
		/// No parameterless constructor is declared, so this command is created in code with a plan
		/// id, a transparency and an ignore list.
		/// </summary>
		public CmdSetFloorPlanTransparent(string planId,float trans,List<string> list)
		{
			id = planId;
			transparency = trans;
			ignoreObjList = list;
		}

		public override void Execute()
		{
			BaseObject obj = FindObject();
			if (obj == null || obj.ClsID != ModelType.FLOOR_PLAN)
			{
				return;
			}
			
			string assetID = obj.ID;
			// For example, plan ID "p1" gives "setPlanTransparent_p1". The locals shadow the
			// fields, so the base names stay unchanged across runs.
			string matModifyName = this.matModifyName + "_" + assetID;
			string roomModifyName = this.roomModifyName + "_" + assetID;
			string combineModifyName = this.combineModifyName + "_" + assetID;

			//设置物件材质
			MaterialModifier mfer = ModifierManager.Instance.FindModifier<MaterialModifier>(matModifyName);
			// Find-or-create lets repeated runs on one plan reuse one modifier of each kind. The
			// transparency is reapplied each time.
			if(mfer == null)
			{
				mfer = ModifierManager.Instance.CreateModifier<MaterialModifier>(matModifyName);
			}
			mfer.SetTransparency(transparency);
			//设置房间材质
			RoomTransparencyModifier rfer = ModifierManager.Instance.FindModifier<RoomTransparencyModifier>(roomModifyName);
			if(rfer == null)
			{
				rfer = ModifierManager.Instance.CreateModifier<RoomTransparencyModifier>(roomModifyName);
			}
			rfer.SetTransparency(transparency);

			CombineObjModifer cfer = ModifierManager.Instance.FindModifier<CombineObjModifer>(combineModifyName);
			if(cfer == null)
			{
				cfer = ModifierManager.Instance.CreateModifier<CombineObjModifer>(combineModifyName);
			}
			cfer.SetTransparency(transparency);
			
			BaseObject bo = obj;
			if (bo != null)
			{
				FloorPlan fp = bo as FloorPlan;
				List<Placement> ps = fp.placementList;
				for (int j = 0; j < ps.Count; j++)
				{
					Placement p = ps[j];
					// The ignore list is matched against UserID, not the object ID. It applies
					// only to top-level placements and groups, and doors and windows below are
					// added regardless.
					if(ignoreObjList.Contains(p.UserID))
					{
						continue;
					}
					mfer.AddObject(p);
				}
				List<PlacementGroup> pgs = fp.groupList;
				for(int j=0;j<pgs.Count;j++)
				{
					if(ignoreObjList.Contains(pgs[j].UserID))
					{
						continue;
					}
					AddGroupToModifier(pgs[j],mfer);
				}
				List<DoorOrWindow> dows=fp.doorOrWindowList;
				for(int j=0;j<dows.Count;j++)
				{
					mfer.AddObject(dows[j]);
				}
				List<Room> rooms = fp.roomList;
				for(int j=0;j<rooms.Count;j++)
				{
					Room room = rooms[j];
					// Rooms go to the room modifier rather than the material modifier.
					rfer.AddObject(room);
				}
				
				// The plan itself goes to the combine modifier, whose transparency was set above.
				cfer.AddObject(fp);
				
				// UpdateModify is called once, after every object has been added, and only on the
				// material modifier in this method.
				mfer.UpdateModify();
			}
		}

		/// <summary>
		/// Recursively adds every placement in a group and its nested groups. The ignore list is
		/// not checked below the top level.
		/// </summary>
		void AddGroupToModifier(PlacementGroup group,Modifier modifier)
		{
			List<Placement> ps = group.placementList;
			for(int i=0;i<ps.Count;i++)
			{
				Placement p = ps[i];
				modifier.AddObject(p);
			}
			List<PlacementGroup> pgs = group.groupList;
			for(int i=0;i<pgs.Count;i++)
			{
				AddGroupToModifier(pgs[i],modifier);
			}
		}
		
		public override void FromJson (JsonData jsonData)
		{
			base.FromJson (jsonData);
			// Clear-then-append means only the ids in this JSON are ignored. The transparency
			// keeps its previous value when "trans" is absent.
			ignoreObjList.Clear();
			if(jsonData.ContainsKey("trans"))
			{
				transparency = float.Parse(jsonData["trans"].ToString());
			}
			
			if(jsonData.ContainsKey("ignoreUIds"))
			{
				for(int i=0;i<jsonData["ignoreUIds"].Count;i++)
				{
					ignoreObjList.Add(jsonData["ignoreUIds"][i].ToString());
				}
			}
		}
	}

	public class CmdResetFloorPlanTransparent : ObjectCommand
	{
		/// <summary>
		/// These must equal the base names used by CmdSetFloorPlanTransparent, since the modifier
		/// names are rebuilt the same way from the plan ID.
		/// </summary>
		string matModifyName = "setPlanTransparent";
		string roomModifyName = "roomSetPlanTransparent";
		string combineModifyName = "combineSetTransparent";
		public CmdResetFloorPlanTransparent(string planId)
		{
			id = planId;
		}
		
		public override void Execute()
		{
			BaseObject obj = FindObject();
			if (obj == null || obj.ClsID != ModelType.FLOOR_PLAN)
			{
				return;
			}
			
			string assetID = obj.ID;
			string matModifyName = this.matModifyName + "_" + assetID;
			string roomModifyName = this.roomModifyName + "_" + assetID;
			string combineModifyName = this.combineModifyName+"_"+assetID;
			
			// A modifier that was never created is skipped, so resetting a plan that was never
			// made transparent does nothing.
			MaterialModifier mfer = ModifierManager.Instance.FindModifier<MaterialModifier>(matModifyName);
			if(mfer!=null)
			{
				mfer.Clear();
			}

			RoomTransparencyModifier rfer = ModifierManager.Instance.FindModifier<RoomTransparencyModifier>(roomModifyName);
			if(rfer!=null)
			{
				rfer.Clear();
			}

			CombineObjModifer cfer = ModifierManager.Instance.FindModifier<CombineObjModifer>(combineModifyName);
			if(cfer!=null)
			{
				cfer.Clear();
			}
		}
		
		public override void FromJson (JsonData jsonData)
		{
			base.FromJson (jsonData);
		}
	}

	/// <summary>
	/// 设置构建空间内物件的透明度
	/// </summary>
	public class CmdSetWallsInFloorPlanTransparent : ObjectCommand
	{
		public float transparency = 0.3f;
		/// <summary>
		/// These share their names with CmdSetFloorPlanTransparent's material and combine
		/// modifiers, so both commands act on the same modifiers for a given plan.
		/// </summary>
		string matModifyName = "setPlanTransparent";
		string combineModifyName = "combineSetTransparent";
		List<string> ignoreObjList = new List<string> ();
		public CmdSetWallsInFloorPlanTransparent()
		{
		}
		public CmdSetWallsInFloorPlanTransparent(string planId,float trans,List<string> list)
		{
			id = planId;
			transparency = trans;
			ignoreObjList = list;
		}
		
		public override void Execute()
		{
			BaseObject obj = FindObject();
			if (obj == null || obj.ClsID != ModelType.FLOOR_PLAN)
			{
				return;
			}
			
			string assetID = obj.ID;
			string matModifyName = this.matModifyName + "_" + assetID;
			string combineModifyName = this.combineModifyName + "_" + assetID;
			
			MaterialModifier mfer = ModifierManager.Instance.FindModifier<MaterialModifier>(matModifyName);
			if(mfer == null)
			{
				mfer = ModifierManager.Instance.CreateModifier<MaterialModifier>(matModifyName);
			}
			mfer.SetTransparency(transparency);
			
			CombineObjModifer cfer = ModifierManager.Instance.FindModifier<CombineObjModifer>(combineModifyName);
			if(cfer == null)
			{
				cfer = ModifierManager.Instance.CreateModifier<CombineObjModifer>(combineModifyName);
			}
			cfer.SetTransparency(transparency);
			
			BaseObject bo = obj;
			if (bo != null)
			{
				FloorPlan fp = bo as FloorPlan;
				// Only doors and windows go to the material modifier and the plan to the combine
				// modifier. Placements and rooms are not added here.
				List<DoorOrWindow> dows=fp.doorOrWindowList;
				for(int j=0;j<dows.Count;j++)
				{
					mfer.AddObject(dows[j]);
				}
				
				cfer.AddObject(fp);
				
				mfer.UpdateModify();
			}
		}
		
		public override void FromJson (JsonData jsonData)
		{
			base.FromJson (jsonData);
			ignoreObjList.Clear();
			if(jsonData.ContainsKey("trans"))
			{
				transparency = float.Parse(jsonData["trans"].ToString());
			}
			
			if(jsonData.ContainsKey("ignoreUIds"))
			{
				for(int i=0;i<jsonData["ignoreUIds"].Count;i++)
				{
					ignoreObjList.Add(jsonData["ignoreUIds"][i].ToString());
				}
			}
		}
	}
	
	public class CmdResetWallsInFloorPlanTransparent : ObjectCommand
	{
		string matModifyName = "setPlanTransparent";
		string combineModifyName = "combineSetTransparent";
		public CmdResetWallsInFloorPlanTransparent()
		{
		}
		public CmdResetWallsInFloorPlanTransparent(string planId)
		{
			id = planId;
		}
		
		public override void Execute()
		{
			BaseObject obj = FindObject();
			if (obj == null || obj.ClsID != ModelType.FLOOR_PLAN)
			{
				return;
			}
			
			string assetID = obj.ID;
			string matModifyName = this.matModifyName + "_" + assetID;
			string combineModifyName = this.combineModifyName+"_"+assetID;
			
			// Because the names are shared, clearing these also removes material and combine
			// transparency that other Set commands applied to this plan. The room modifier is left
			// as it is.
			MaterialModifier mfer = ModifierManager.Instance.FindModifier<MaterialModifier>(matModifyName);
			if(mfer!=null)
			{
				mfer.Clear();
			}
			
			CombineObjModifer cfer = ModifierManager.Instance.FindModifier<CombineObjModifer>(combineModifyName);
			if(cfer!=null)
			{
				cfer.Clear();
			}
		}
		
		public override void FromJson (JsonData jsonData)
		{
			base.FromJson (jsonData);
		}
	}

	/// <summary>
	/// 设置构建空间下，除了门窗外的所有物件透明度
	/// </summary>
	public class CmdSetPlacementsInFloorPlanTransparent : ObjectCommand
	{
		public float transparency = 0.3f;
		/// <summary>
		/// Same material modifier name as the other Set commands, so all of them feed one modifier
		/// per plan.
		/// </summary>
		string matModifyName = "setPlanTransparent";
		string combineModifyName = "combineSetTransparent";
		List<string> ignoreObjList = new List<string> ();
		public CmdSetPlacementsInFloorPlanTransparent()
		{
		}
		public CmdSetPlacementsInFloorPlanTransparent(string planId,float trans,List<string> list)
		{
			id = planId;
			transparency = trans;
			ignoreObjList = list;
		}
		
		public override void Execute()
		{
			BaseObject obj = FindObject();
			if (obj == null || obj.ClsID != ModelType.FLOOR_PLAN)
			{
				return;
			}
			
			string assetID = obj.ID;
			string matModifyName = this.matModifyName + "_" + assetID;
			
			MaterialModifier mfer = ModifierManager.Instance.FindModifier<MaterialModifier>(matModifyName);
			if(mfer == null)
			{
				mfer = ModifierManager.Instance.CreateModifier<MaterialModifier>(matModifyName);
			}
			mfer.SetTransparency(transparency);
			
			BaseObject bo = obj;
			if (bo != null)
			{
				FloorPlan fp = bo as FloorPlan;
				// Placements and groups are added, but doors, windows and rooms are not, unlike
				// CmdSetFloorPlanTransparent.
				List<Placement> ps = fp.placementList;
				for (int j = 0; j < ps.Count; j++)
				{
					Placement p = ps[j];
					if(ignoreObjList.Contains(p.UserID))
					{
						continue;
					}
					mfer.AddObject(p);
				}
				List<PlacementGroup> pgs = fp.groupList;
				for(int j=0;j<pgs.Count;j++)
				{
					if(ignoreObjList.Contains(pgs[j].UserID))
					{
						continue;
					}
					AddGroupToModifier(pgs[j],mfer);
				}
				
				mfer.UpdateModify();
			}
		}
		
		void AddGroupToModifier(PlacementGroup group,Modifier modifier)
		{
			List<Placement> ps = group.placementList;
			for(int i=0;i<ps.Count;i++)
			{
				Placement p = ps[i];
				modifier.AddObject(p);
			}
			List<PlacementGroup> pgs = group.groupList;
			for(int i=0;i<pgs.Count;i++)
			{
				AddGroupToModifier(pgs[i],modifier);
			}
		}
		
		public override void FromJson (JsonData jsonData)
		{
			base.FromJson (jsonData);
			ignoreObjList.Clear();
			if(jsonData.ContainsKey("trans"))
			{
				transparency = float.Parse(jsonData["trans"].ToString());
			}
			
			if(jsonData.ContainsKey("ignoreUIds"))
			{
				for(int i=0;i<jsonData["ignoreUIds"].Count;i++)
				{
					ignoreObjList.Add(jsonData["ignoreUIds"][i].ToString());
				}
			}
		}
	}
	
	public class CmdResetPlacementsInFloorPlanTransparent : ObjectCommand
	{
		string matModifyName = "setPlanTransparent";
		string combineModifyName = "combineSetTransparent";
		public CmdResetPlacementsInFloorPlanTransparent()
		{
		}
		public CmdResetPlacementsInFloorPlanTransparent(string planId)
		{
			id = planId;
		}
		
		public override void Execute()
		{
			BaseObject obj = FindObject();
			if (obj == null || obj.ClsID != ModelType.FLOOR_PLAN)
			{
				return;
			}
			
			string assetID = obj.ID;
			string matModifyName = this.matModifyName + "_" + assetID;
			
			// Clearing the shared material modifier also drops transparency added by
			// CmdSetFloorPlanTransparent or CmdSetWallsInFloorPlanTransparent for this plan.
			MaterialModifier mfer = ModifierManager.Instance.FindModifier<MaterialModifier>(matModifyName);
			if(mfer!=null)
			{
				mfer.Clear();
			}
		}
		
		public override void FromJson (JsonData jsonData)
		{
			base.FromJson (jsonData);
		}
	}

	//开启/关闭楼层线框碰撞体
	public class CmdEnableFloorPlanCollider : ObjectCommand
	{
		/// <summary>
		/// Defaults to false. FromJson reads the capitalized key "Enable", unlike the lowercase
		/// "enable" used by other commands here.
		/// </summary>
		public bool enable;
		public CmdEnableFloorPlanCollider()
		{
		}
		
		public override void Execute()
		{
			BaseObject obj = FindObject();
			if(obj!=null)
			{
				FloorPlan fp = obj as FloorPlan;
				// The SelectedCube GameObject is shown or hidden as a whole, and the object found
				// is expected to be a FloorPlan.
				fp.SelectedCube.SetActive(enable);
			}
		}
		
		public override void UnExecute()
		{
			BaseObject obj = FindObject();
			if(obj!=null)
			{
				FloorPlan fp = obj as FloorPlan;
				fp.SelectedCube.SetActive(!enable);
			}
		}
		
		public override void FromJson (JsonData jsonData)
		{
			base.FromJson (jsonData);
			if(jsonData.ContainsKey("Enable"))
			{
				enable = bool.Parse(jsonData["Enable"].ToString());
			}
		}
	}

    public class CmdEnablePlanColliderInBuilding : ObjectCommand
    {
        public bool enable = true;
        public CmdEnablePlanColliderInBuilding()
        {
        }

        public override void Execute()
        {
            BaseObject obj = FindObject();
            if (obj != null)
            {
                Building building = obj as Building;
                for (int i = 0; i < building.planList.Count; i++)
                {
                    FloorPlan fp = building.planList[i] as FloorPlan;
                    // Every plan's SelectedCube follows the flag.
                    fp.SelectedCube.SetActive(enable);
                    for (int j = 0; j < fp.roomList.Count; j++)
                    {
                        Room room = fp.roomList[j];
                        Floor floor = room.GetFloor();
                        // Room surfaces do not follow the flag. Each floor, ceiling, hung ceiling
                        // and roof enables its collider according to its own StateShow.
                        floor.EnableCollider(floor.StateShow);
                        Ceiling ceiling = room.GetCeiling();
                        ceiling.EnableCollider(ceiling.StateShow);
                        HungCeiling hungCel = room.GetHungCeiling();
                        hungCel.EnableCollider(hungCel.StateShow);
                        Roof roof = room.GetRoof();
                        roof.EnableCollider(roof.StateShow);
                    }
                }
            }
        }

        public override void UnExecute()
        {
            BaseObject obj = FindObject();
            if (obj != null)
            {
                Building building = obj as Building;
                for (int i = 0; i < building.planList.Count; i++)
                {
                    FloorPlan fp = building.planList[i] as FloorPlan;
                    // Undo only flips the SelectedCube objects, and room surface colliders stay as
                    // Execute left them.
                    fp.SelectedCube.SetActive(!enable);
                }
            }
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            if (jsonData.ContainsKey("Enable"))
            {
                enable = bool.Parse(jsonData["Enable"].ToString());
            }
        }
    }

	//开启/关闭指定构造空间下合并物件的碰撞体
	public class CmdEnablePlacementsColliderInFloorPlan : ObjectCommand
	{
		bool enable = true;
		public CmdEnablePlacementsColliderInFloorPlan()
		{
		}
		public CmdEnablePlacementsColliderInFloorPlan(string planId,bool e)
		{
			id = planId;
			enable = e;
		}

		public override void Execute()
		{
			BaseObject obj = FindObject();
			if(obj == null || obj.ClsID != ModelType.FLOOR_PLAN)
			{
				return;
			}
			FloorPlan fp = obj as FloorPlan;

			//开启/关闭合并物件的碰撞检测
			List<GameObject> combGoList = fp.combinePlacementList;
			for(int i=0;i<combGoList.Count;i++)
			{
				GameObject combGo = combGoList[i];
				MeshCollider mfc = combGo.GetComponent<MeshCollider>();
				// Enabling adds a MeshCollider only when none exists, and disabling destroys an
				// existing one. Both directions can therefore be repeated without stacking
				// components.
				if(enable)
				{
					if(mfc == null)
					{
						combGo.AddComponent<MeshCollider>();
					}
				}
				else
				{
					if(mfc!=null)
					{
						// Unity removes the component at the end of the current frame, so it is
						// still present until then.
						GameObject.Destroy(mfc);
					}
				}
			}
		}

		public override void FromJson (JsonData jsonData)
		{
			base.FromJson (jsonData);
			if(jsonData.ContainsKey("enable"))
			{
				enable = bool.Parse(jsonData["enable"].ToString());
			}
		}
	}

	//开启指定建筑下的物件的碰撞体
    public class CmdEnablePlacementsColliderInBuilding : ObjectCommand
    {
        public bool enable = true;
        public CmdEnablePlacementsColliderInBuilding()
        {
        }
        public CmdEnablePlacementsColliderInBuilding(string buildingId, bool e)
        {
            id = buildingId;
            enable = e;
        }

        public override void Execute()
        {
            BaseObject obj = FindObject();
            if (obj == null || obj.ClsID != ModelType.BUILDING)
            {
                return;
            }
            Building building = obj as Building;
            for (int i = 0; i < building.planList.Count; i++)
            {
                FloorPlan fp = building.planList[i] as FloorPlan;
                // A floor-plan command is built for each plan ID and run at once, and it resolves
                // the plan again through FindObject.
                CmdEnablePlacementsColliderInFloorPlan cmdEnableFp = new CmdEnablePlacementsColliderInFloorPlan(fp.ID, enable);
                cmdEnableFp.Execute();
            }
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            if (jsonData.ContainsKey("enable"))
            {
                enable = bool.Parse(jsonData["enable"].ToString());
            }
        }
    }

    public class CmdEnablePlacementsColliderInWorld : ObjectCommand
    {
        public bool enable = true;
        public CmdEnablePlacementsColliderInWorld()
        {
        }
        public CmdEnablePlacementsColliderInWorld(bool e)
        {
            enable = e;
        }

        public override void Execute()
        {
            // Targets the current world rather than an id from JSON. Buildings are processed
            // first, then the world's own plan.
            World world = World.current as World;
            for (int i = 0; i < world.buildingList.Count; i++)
            {
                Building building = world.buildingList[i] as Building;
                CmdEnablePlacementsColliderInBuilding cmdEnableBd = new CmdEnablePlacementsColliderInBuilding(building.ID, enable);
                cmdEnableBd.Execute();
            }
            //最外围的构建空间
            CmdEnablePlacementsColliderInFloorPlan cmdEnableFp = new CmdEnablePlacementsColliderInFloorPlan(world.plan.ID, enable);
            cmdEnableFp.Execute();
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            if (jsonData.ContainsKey("enable"))
            {
                enable = bool.Parse(jsonData["enable"].ToString());
            }
        }
    }

	//设置楼层间的间距
	public class CmdSetExpandFloorPlanHeight : ObjectCommand
	{
		float height;
		public CmdSetExpandFloorPlanHeight()
		{
			dirtyScene = false;
		}
		
		public override void Execute()
		{
			// Assigned through the Building type, so it is one shared value for all buildings.
			// height stays 0 or keeps its last value when JSON lacks "height".
			Building.ExpandHeight = height;
		}
		
		public override void FromJson (JsonData jsonData)
		{
			base.FromJson (jsonData);
			if(jsonData.ContainsKey("height"))
			{
				height = float.Parse(jsonData["height"].ToString());
			}
		}
	}

	//设置路径颜色
	public class CmdSetPipeLineColor : ObjectCommand
	{
		Color color = Color.white;
		public CmdSetPipeLineColor()
		{
			dirtyScene = false;
		}
		
		public override void Execute()
		{
			// Several objects can be found, and each is checked separately.
			List<BaseObject> objs = FindObjects();
			if(objs==null)
			{
				return;
			}
			for(int i=0;i<objs.Count;i++)
			{
				BaseObject obj = objs[i];
				// Objects that are not pipe lines are skipped.
				if(obj.ClsID == ModelType.MT_PIPE_LINE)
				{
					PipeLine pl = obj as PipeLine;
					pl.SetColor(color);
				}
			}
		}
		public override void FromJson (JsonData jsonData)
		{
			base.FromJson (jsonData);
			if(jsonData.ContainsKey("color"))
			{
				// The array's first three numbers become red, green and blue, and alpha is fixed
				// at 1. For example, [1, 0, 0] gives opaque red.
				color = new Color(float.Parse(jsonData["color"][0].ToString()),
				                  float.Parse(jsonData["color"][1].ToString()),
				                  float.Parse(jsonData["color"][2].ToString()),
				                  1f);
			}
		}
	}

	//设置路径材质
	public class CmdSetPipeLineTexture : ObjectCommand
	{
		string texBId = string.Empty;
		public CmdSetPipeLineTexture()
		{
			dirtyScene = false;
		}
		
		public override void Execute()
		{
			List<BaseObject> objs = FindObjects();
			if(objs==null)
			{
				return;
			}
			for(int i=0;i<objs.Count;i++)
			{
				BaseObject obj = objs[i];
				if(obj.ClsID == ModelType.MT_PIPE_LINE)
				{
					PipeLine pl = obj as PipeLine;
					// A new texture takes effect by storing the bundle ID and rebuilding the pipe
					// line.
					pl.TextureBundleID = texBId;
					pl.Build();
				}
			}
		}
		public override void FromJson (JsonData jsonData)
		{
			base.FromJson (jsonData);
			if(jsonData.ContainsKey("texBId"))
			{
				texBId = jsonData["texBId"].ToString();
			}
		}
	}

	/// <summary>
	/// 重置场景
	/// </summary>
	class CmdResetDebugScene : BaseCommand
	{
		public CmdResetDebugScene()
		{
			
		}
		
		/// <summary>
		/// Order of steps: the command history is cleared, all objects are destroyed, placemarks
		/// are removed, the debug scene is loaded, and finally the camera is stopped and unpaused.
		/// </summary>
		public override void Execute()
		{
			CommandManager.Instance.Clear();

			Dranonor.ObjectManager.Instance.DestroyAllObjects();

			// 清空场景里面批注
			if (PlacemarkManager.Instance.PlacemarkDict.Count != 0)
			{
				// Keys are copied into a list first, so the dictionary is not being enumerated
				// while DestroyPlacemark runs.
				List<string> pmKeys = new List<string>();
				foreach (string assetID in PlacemarkManager.Instance.PlacemarkDict.Keys)
				{
					pmKeys.Add(assetID);
				}
				for (int i = 0; i < pmKeys.Count; i++)
				{
					PlacemarkManager.Instance.DestroyPlacemark(pmKeys[i]);
				}
			}

			// The cast requires the running app to be a ViewApp; any other BaseApp throws
			// InvalidCastException here.
			ViewApp va = (ViewApp)BaseApp.Instance;
			
			//初始化游戏场景
			va.LoadDebugScene();

			//如果相机是停止状态，重置相机状态
			OrbitCamera.Instance.StopFlying();
			if(OrbitCamera.Instance.Pause)
				OrbitCamera.Instance.Pause = false;
		}

		public override void UnExecute()
		{
			
		}

	}
}
