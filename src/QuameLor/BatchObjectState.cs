/*
 * Lays out a row of copies of one scene object along a mouse drag, then turns that row into real
 * objects when the state ends. OnEnable reads the object ID from StateManager, measures the
 * object, hides it and turns off box selection. Each Update casts the mouse onto a floor plane
 * through Pick, works out how many copies fit between the start point and the cursor, and adds,
 * removes and places temporary clones to match. A left click sets applyDrag and a right click
 * clears it, and both switch to SelectState. OnDisable then calls ApplyBatch, which either commits
 * the row as one undoable command group or throws the clones away.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System;
using Dranonor;

namespace QuameLor
{
	public class BatchObjectState: MonoBehaviour
	{        
		/// <summary>
		/// Cursor hit point on the floor plane, written by Pick each frame; picked is false when
		/// the ray misses the plane.
		/// </summary>
		private Vector3 pickedPos = Vector3.zero;
		private bool picked = false;

		private float objDis = 0f;
		/// <summary>
		/// Copy count from the last drag frame; it stays -1 until the first picked frame, so OnGUI
		/// shows no tooltip before then.
		/// </summary>
		private int objNum = -1;

        /// <summary>
        /// Set by OnGUI before the state change; ApplyBatch reads it to choose between committing
        /// and cancelling.
        /// </summary>
        private bool applyDrag = false;

		private bool dragStraight = false;
		private Dranonor.BaseObject sourceObj;
		private Vector3 dragStartPos;
		//sourceObject的Collider
		private Collider sourceCollider = null;
		//创建的obj对象列表
		private List<GameObject> dragObjList = new List<GameObject>();
		//原始对象的size
		private Vector3 objSize = Vector3.one;
		//sourceObject与要创建的每个obj之间距
		private float objInterval = 1f;
		//每个obj在X方向的长度
		private float prefabLenX = 1f;
		//每个obj在Z方向的长度
		private float prefabLenZ = 1f;

		/// <summary>
		/// Extra yaw in degrees that the arrow keys change in steps of 90.
		/// </summary>
		private float increaseRotation = 0f;

		private void OnEnable()
		{			
			// The state parameter is expected to be the ID string of the object to repeat.
			object obj = StateManager.Instance.Param;
			string objId = string.Empty;

			if (obj == null)
			{
				Debug.LogError("BatchObjectState param error");
				return;
			}
			
			objId = obj as string;			
			sourceObj = ObjectManager.Instance.FindObject(objId);
			dragStartPos = sourceObj.transform.position;

			if (sourceObj.CompareTag("Placement") || sourceObj.CompareTag("Facade"))
			{
				bool useUser = true;

				// A single BoxCollider with a non-zero X size gives the footprint directly;
				// otherwise the size comes from the object's computed bounds.
				if(sourceObj.cachedColliders.Length==1  && sourceObj.cachedColliders[0] is BoxCollider)
				{
					BoxCollider boxCollider = sourceObj.cachedColliders[0] as BoxCollider;	
				    if(boxCollider.size.x!=0)
					{
				        objSize = boxCollider.size;
						useUser = false;
				    }
				}
                
				if(useUser)
				{
					Bounds bounds = ObjectUtil.CalculateBounds(sourceObj.gameObject);

					objSize = bounds.size;
				}

				// Update recomputes both lengths every frame from objSize and objInterval, so
				// these values only last until the first Update.
				prefabLenX = objSize.x;
				prefabLenZ = objSize.y;
			}
			else
			{
				Bounds bounds = ObjectUtil.CalculateBounds(sourceObj.gameObject);

				objSize = bounds.size;

				prefabLenX = objSize.x;
				prefabLenZ = objSize.y;

				
			}
			increaseRotation = 0f;
			objInterval = 1f;
			// The source is hidden while dragging and shown again by ApplyBatch, which either
			// moves it to the first slot or restores it.
			sourceObj.gameObject.SetActive(false);

			PromptPanel.Instance.ShowInfo(Language.get("Ctrl+滚轮：调整间距。方向键：旋转物体。"),10f);
			//批量排布时不能框选
			Selector.Instance.enabled = false;
		}

		private void OnDisable()
		{
			ApplyBatch();
			//可以框选
			Selector.Instance.enabled = true;
		}

		/// <summary>
		/// Snaps pos onto the X or Z line through refPos, keeping the larger offset. With pos
		/// (3,y,10) and refPos (0,0,0), xDis is 10 and zDis is 3, so x becomes 0 and the result is
		/// (0,y,10). newPos is copied before pos.y is zeroed, so the returned Y is the input Y.
		/// </summary>
		public Vector3 StraightPosition(Vector3 pos, Vector3 refPos)
		{
			Vector3 newPos = pos;

			pos.y = 0f;

			refPos.y =0f;
			float xDis = Vector3.Distance(new Vector3(refPos.x, pos.y, pos.z), refPos);
			float zDis = Vector3.Distance(new Vector3(pos.x, pos.y, refPos.z), refPos);
			if (xDis > zDis)
			{
				newPos.x = refPos.x;
			}
			else
			{
				newPos.z = refPos.z;
			}


			return newPos;
		}
        
		private void Update()
		{
			Pick();
			// Pick runs first so picked stays current even while the mouse is over the GUI, but
			// input and layout are skipped then.
			if(GUIManager.Instance.IsMouseOverAny() || GUIUtility.hotControl !=0) return;
			float mouseScrollWheel = Input.GetAxis("Mouse ScrollWheel");
			if((Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftControl)) && mouseScrollWheel !=0)
			{
				OrbitCamera.Instance.enableZoom = false;
				// Ctrl+scroll adjusts spacing instead of zoom; the clamp below keeps the
				// multiplier between 1 and 1000.
				objInterval += mouseScrollWheel;				
			}
			else OrbitCamera.Instance.enableZoom = true;
			objInterval = Mathf.Clamp(objInterval,1,1000);
			prefabLenX = objSize.x * objInterval;
			prefabLenZ = objSize.z * objInterval;

            
			//直线方向拖动
			if (Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift))
				dragStraight = true;
			else
				dragStraight = false;
			//旋转增量
			if (Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.RightArrow))
				increaseRotation += 90f;
			if (Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.LeftArrow))
				increaseRotation -= 90f;
        
			//如果选中了物体
			if (picked)
			{
				Vector3 currentPos = pickedPos;
			
				if (dragStraight)
				{
					currentPos = StraightPosition(currentPos, dragStartPos);
				}
			
					
				//求出鼠标点和起点的向量距离
				Vector3 vStart = currentPos;
				vStart.y = 0f;
				Vector3 vEnd = dragStartPos;
				vEnd.y = 0f;
					
            
				float nLen = Vector3.Distance(vStart, vEnd);
				//求出从起点到鼠标点的向量（已归一化）
				Vector3 nVector = Vector3.Normalize(vStart - vEnd);                  

				// At 0 or 180 degrees of extra yaw the X length is the step along the drag, at ±90
				// the Z length; -180 % 180 is also 0, so it counts as unrotated.
				float prefabLenTotal =  increaseRotation %180==0 ? prefabLenX * sourceObj.transform.localScale.x : prefabLenZ*sourceObj.transform.localScale.z;

				float fDis = nLen / prefabLenTotal;

				// Rounded up, so a partly covered step still gets a copy. With nLen 5 and a step
				// of 2, fDis is 2.5, giving 3 copies, objTotal 6, and the lerp below places them
				// 0, 2 and 4 units from the start. When the cursor is on the start point the count
				// is 0 and every clone is removed.
				objNum = Mathf.CeilToInt(fDis);

				//物体总长度
				float objTotal = objNum * prefabLenTotal;

				Vector3 endPos = dragStartPos + (nVector * objTotal);
					
				//修改物体数量
				if (objNum > dragObjList.Count)
				{
					IncreaseObjList(objNum - dragObjList.Count, dragObjList, dragStartPos);				   
				}
				else if (objNum < dragObjList.Count)
				{
					// DecreaseObjList must not be asked for more than the list holds; here the
					// count is the exact surplus.
					DecreaseObjList(dragObjList.Count - objNum, dragObjList);				   
				}
            
				//移动藤蔓					
				Vector3 rightVector = Vector3.Cross(nVector, Vector3.up);
				rightVector.Normalize();

				Quaternion quaternion = Quaternion.identity;
				// The cross product is zero when there is no drag direction, and LookRotation is
				// not used for that case, so the rotation stays at identity.
				if (!rightVector.Equals(Vector3.zero))
				{
					quaternion = Quaternion.LookRotation(rightVector, Vector3.up) * Quaternion.AngleAxis(increaseRotation, Vector3.up);
				}
                // rotationZ is 0, so centerOffset is zero and positions come straight from the
                // lerp.
                float rotationZ = 0f;

                Vector3 centerOffset = quaternion* new Vector3(0,0,rotationZ);

				for (int i = 0; i < dragObjList.Count; i++)
				{
					GameObject vineObj = dragObjList[i];

					// i / Count runs from 0 toward 1 without reaching it, so the last copy sits
					// one step short of endPos.
					float currentLen = (float)i / dragObjList.Count;

					Vector3 myPos = Vector3.Lerp(dragStartPos, endPos, currentLen);
					Vector3 setOut  = centerOffset + myPos;

					// Copies keep the source object's height rather than the floor plane's height.
					setOut.y = sourceObj.transform.position.y;
					vineObj.transform.position = setOut;

					vineObj.transform.rotation = quaternion;
				}

				if (dragObjList.Count >= 2)
					objDis = (dragObjList[0].transform.position - dragObjList[1].transform.position).magnitude;
				else
					objDis = 0f;
			}
		}
	  
		private void OnGUI()
		{
		           Event E = Event.current;
		           
		           //鼠标右键取消操作
		if (E.isMouse && E.type == UnityEngine.EventType.MouseDown)
		           {
		               // Both buttons leave the state through ChangeState; only applyDrag decides
		               // whether ApplyBatch commits or discards. The middle button is consumed
		               // without any action.
		               if (E.button == 0)
		            {   
						applyDrag = true;
		                StateManager.Instance.ChangeState(typeof(SelectState).Name);
		            }
		               else if (E.button == 1)
		            {         
						applyDrag = false;
		                StateManager.Instance.ChangeState(typeof(SelectState).Name);
		            }
		               else if (E.button == 2)
		            {     }

		               E.Use();
		           }
            
		if (picked)
		{
		if (objNum >= 0)
		{
			string tipShow = Language.get("数量：")+objNum.ToString();

			if(objDis>0f)
			{
				tipShow += Language.get("   间距：") + objDis.ToString("F2");
			}
			Dranonor.TooltipPanel.Instance.ToolTip = tipShow;
		}
		}
		}
       
		private void ApplyBatch()
		{
			if (applyDrag && dragObjList.Count > 0)
			{
				// Clone positions and rotations are made local to the source's parent object.
				Dranonor.BaseObject parentObj = ObjectManager.Instance.FindObject(sourceObj.ParentObject.ID);

				CommandManager.Instance.Begin("Apply Batch");

				int index = dragObjList.Count - 1;
				float dis = dragObjList[0].transform.position.x - dragObjList[index].transform.position.x;

				List<BaseObject> selList = new List<BaseObject>();

				//复制第一个
				CommandManager.Instance.Execute(new CmdTranslate(sourceObj, dragObjList[0].transform.position, dragObjList[0].transform.rotation));
				sourceObj.gameObject.SetActive(true);
				selList.Add(sourceObj);
				GameObject.Destroy(dragObjList[0]);

				for (int i = 1; i < dragObjList.Count; i++)
				{
					GameObject go = dragObjList[i];

					Vector3 p = go.transform.position;
					p.y = sourceObj.transform.position.y;
					Quaternion r = go.transform.rotation;
					Vector3 localPos = parentObj.transform.InverseTransformPoint(p);
					Quaternion localRot = r * Quaternion.Inverse(parentObj.transform.rotation);
					Vector3 localScale = sourceObj.transform.localScale;

					// Only Placement, Facade and PlacementGroup tags produce clones; for other
					// tags the temporary copy is destroyed and nothing is created in its place.
					if (sourceObj.CompareTag("Placement") || sourceObj.CompareTag("Facade"))
					{

						// New placements are parented to the current floor plan, or to the current
						// building when no floor plan is active.
						BaseObject currentParentObj = FloorPlan.current;
						if (currentParentObj == null)
						{
							currentParentObj = Building.current;
						}
						
						Placement placement = sourceObj as Placement;

						CmdClonePlacement cmdClonePlacement = new CmdClonePlacement(placement, localPos, localRot, localScale, currentParentObj);
						CommandManager.Instance.Execute(cmdClonePlacement);

						Dranonor.Placement newObj = cmdClonePlacement.GetResult();

						if (DeployManager.Instance && DeployManager.Instance.IsDeploying)
						{
							SceneLoader.Instance.GetDisplaySetting().SetPickable(newObj.ID, true);
						}

						Selector.Instance.AddCandidate(newObj);
						selList.Add(newObj);
					}
					else if (sourceObj.CompareTag("PlacementGroup"))
					{
						PlacementGroup placementGroup = sourceObj as PlacementGroup;

						CmdCloneGroup cmdCloneGroup = new CmdCloneGroup(placementGroup, localPos, localRot, localScale);
						CommandManager.Instance.Execute(cmdCloneGroup);

						BaseObject newObj = cmdCloneGroup.GetResult();
						
						Selector.Instance.AddCandidate(newObj);

						selList.Add(newObj);
					}
					GameObject.Destroy(go);
				}

				dragObjList.Clear();

				CommandManager.Instance.Execute(new CmdSelectList(selList));

				// Translate, clones and selection are one command group, so a single undo reverts
				// the whole batch.
				CommandManager.Instance.Commit();

				// Deploy notifications are sent only after the commit, once every object exists.
				if (DeployManager.Instance && DeployManager.Instance.IsDeploying)
				{
					for (int i = 0; i < selList.Count; i++)
					{
						DeployManager.Instance.OnCreateObject(selList[i]);
					}
					EventManager.Instance.FireEvent(null, Dranonor.EventType.DeployObjects, new EventParamsDeployObjects(selList));
				}

			}
			else
			{
				// Cancel path: the hidden source becomes visible again at its old spot and all
				// clones are destroyed.
				sourceObj.gameObject.SetActive(true);
				for (int i = 0; i < dragObjList.Count; i++)
				{
					GameObject go = dragObjList[i];
					GameObject.Destroy(go);
				}

				dragObjList.Clear();
			}
		}

		//增加obj
		private void IncreaseObjList(int addObjNum, List<GameObject> dragObjList, Vector3 dragStartPos)
		{
			for (int i = 0; i < addObjNum; i++)
			{
				// The source is inactive at this point, so each clone is activated explicitly. Its
				// layer is set to Ignore Raycast and it is parented under this component.
				GameObject o = (GameObject.Instantiate(sourceObj.gameObject, dragStartPos, Quaternion.identity)) as GameObject;
				o.SetActive(true);
				o.name = "TempObject";
				o.tag = sourceObj.tag;
				ObjectUtil.SetLayerRecursively(o, "Ignore Raycast");
				o.transform.parent = this.transform;
				dragObjList.Add(o);
			}
		}

		//减少obj
		private void DecreaseObjList(int removeObjNum, List<GameObject> dragObjList)
		{
			for (int i = 0; i < removeObjNum; i++)
			{
				if (i >= dragObjList.Count)
					break;
				GameObject obj = dragObjList[i];
				obj.transform.parent = null;
				Destroy(obj);
			}

			// Removal is from the front; Update places every copy by its index, so which copies
			// are removed makes no difference.
			dragObjList.RemoveRange(0, removeObjNum);
		}
		
        
		private bool Pick()
		{
			Vector3 mOoutPos = Input.mousePosition;
			mOoutPos.z = 0;
			Ray ray = Camera.main.ScreenPointToRay(mOoutPos);
			// Plane(up, d) holds the points where y equals -d, so the default plane is y = 0 and
			// with a floor plan it is y = Offset.
			Plane plane = new Plane(Vector3.up, 0);

			if(FloorPlan.current)
				plane = new Plane(Vector3.up, - FloorPlan.current.Offset);

			float dstFromHitPos = 0;

			// Raycast fails when the ray is parallel to the plane or points away from it, and
			// picked then stops the drag update.
			if (plane.Raycast(ray, out dstFromHitPos))
			{
				pickedPos = ray.GetPoint(dstFromHitPos);
				picked = true;
			}
			else
				picked = false;

			return picked;
		}
	}
}
