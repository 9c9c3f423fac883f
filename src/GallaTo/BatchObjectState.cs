/*
 * Lays out a row of copies of one object along a mouse drag across a horizontal plane. OnEnable
 * looks up the object whose ID is StateManager's Param, measures its size and hides it. Each
 * frame, Update works out how many copies fit between the object's start position and the cursor,
 * resizes a list of temporary clones and places and rotates them. A mouse click in OnGUI changes
 * to SelectState, a left click also setting applyDrag. OnDisable then either turns the clones into
 * real objects in one command group or discards them and shows the original again.
 */
using System.Collections.Generic;
using Dranonor;
using UnityEngine;
using System;

namespace GallaTo
{
    public class BatchObjectState : MonoBehaviour
    {
        /// <summary>
        /// Latest point where the mouse ray meets the measuring plane; picked is false when the ray
        /// misses it.
        /// </summary>
        private Vector3 pickedPos = Vector3.zero;
        private bool picked = false;
        /// <summary>
        /// Copies needed for the current cursor; -1 until the first picked frame, which keeps the
        /// tooltip hidden.
        /// </summary>
        private int objNum = -1;
        /// <summary>
        /// Gap between the first two clones, shown in the tooltip; 0 when there are fewer than two.
        /// </summary>
        private float objDis = 0.0f;
        /// <summary>
        /// Set true by a left click and false by a right click; ApplyBatch keeps the clones only
        /// when it is true.
        /// </summary>
        private bool applyDrag = false;
        private bool dragStraight = false;
        /// <summary>
        /// Temporary clones in order from the start; element 0 sits at the start and becomes the
        /// source's new pose on apply.
        /// </summary>
        private List<GameObject> dragObjList = new List<GameObject>();
        private BaseObject sourceObj;
        private Vector3 dragStartPos;

        private Collider sourceCollider;

        /// <summary>
        /// objSize is the measured footprint, and objInterval is a spacing factor from 1 to 1000
        /// changed by Ctrl+scroll. prefabLenX/Z are the step per copy along X or Z, and
        /// increaseRotation is extra yaw in 90-degree steps.
        /// </summary>
        private Vector3 objSize = Vector3.one;
        private float objInterval = 1.0f;
        private float prefabLenX = 1.0f;
        private float prefabLenZ = 1.0f;
        private float increaseRotation = 0.0f;
        void OnEnable()
        {
            object param = StateManager.Instance.Param;
            string id = string.Empty;
            if (param == null)
            {
                Debug.LogError("BatchObjectState param error");
                return;
            }
            id = param as string;
            sourceObj = ObjectManager.Instance.FindObject(id);
            dragStartPos = sourceObj.transform.position;

            if (sourceObj.CompareTag("Placement") || sourceObj.CompareTag("Facade"))
            {
                bool hasSize = true;
                // A single BoxCollider with a non-zero x size gives the size directly; otherwise
                // hasSize stays true and the bounds of the whole object are computed.
                if (sourceObj.cachedColliders.Length == 1 && (sourceObj.cachedColliders[0] is BoxCollider))
                {
                    BoxCollider boxCol = sourceObj.cachedColliders[0] as BoxCollider;
                    if (boxCol.size.x != 0.0f)
                    {
                        objSize = boxCol.size;
                        hasSize = false;
                    }
                }
                if (hasSize)
                {
                    Bounds bds = ObjectUtil.CalculateBounds(sourceObj.gameObject);
                    objSize = bds.size;
                }
                prefabLenX = objSize.x;
                prefabLenZ = objSize.y;
            }
            else
            {
                Bounds bds1 = ObjectUtil.CalculateBounds(sourceObj.gameObject);
                objSize = bds1.size;
                prefabLenX = objSize.x;
                prefabLenZ = objSize.y;
            }

            increaseRotation = 0.0f;
            objInterval = 1.0f;
            // The source is hidden while the clones stand in for it; ApplyBatch shows it again.
            sourceObj.gameObject.SetActive(false);
            PromptPanel.Instance.ShowInfo(Language.get("Ctrl+滚轮：调整间距。方向键：旋转物体。"), 10.0f);

            // Selector stays off while the state is active and is turned back on in OnDisable.
            Selector.Instance.enabled = false;
        }

        void OnDisable()
        {
            // Runs on every exit from the state, so clones are either applied or cleaned up
            // whatever caused the exit.
            ApplyBatch();
            Selector.Instance.enabled = true;
        }

        /// <summary>
        /// Snaps pos onto an axis-aligned line through refPos, ignoring height. xDis measures only
        /// the z difference and zDis only the x difference. With refPos (0,0,0) and pos (3,0,5),
        /// xDis is 5 and zDis is 3, so x snaps and the result is (0,y,5). The y of the result keeps
        /// pos's original height, because result is copied before y is zeroed.
        /// </summary>
        public Vector3 StraightPosition(Vector3 pos, Vector3 refPos)
        {
            Vector3 result = pos;
            pos.y = 0.0f;
            refPos.y = 0.0f;
            float xDis = Vector3.Distance(new Vector3(refPos.x, pos.y, pos.z), refPos);
            float zDis = Vector3.Distance(new Vector3(pos.x, pos.y, refPos.z), refPos);
            if (xDis > zDis)
            {
                result.x = refPos.x;
            }
            else
            {
                result.z = refPos.z;
            }
            return result;
        }

        void Update()
        {
            // Pick runs before the GUI check, so pickedPos stays current even while the mouse is
            // over a panel.
            Pick();

            if (GUIManager.Instance.IsMouseOverAny() || GUIUtility.hotControl != 0)
            {
                return;
            }

            //change interval
            float scroll = Input.GetAxis("Mouse ScrollWheel");
            // Ctrl+scroll changes the spacing and turns camera zoom off so the same scroll does
            // not zoom; any other frame turns zoom back on.
            if ((Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) && scroll != 0.0f)
            {
                OrbitCamera.Instance.enableZoom = false;
                objInterval += scroll;
            }
            else
            {
                OrbitCamera.Instance.enableZoom = true;
            }

            objInterval = Mathf.Clamp(objInterval, 1.0f, 1000.0f);
            // Recomputed every frame: objSize.x 2 with objInterval 1.5 gives a step of 3.
            prefabLenX = objSize.x * objInterval;
            prefabLenZ = objSize.z * objInterval;

            //staight or not
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                dragStraight = true;
            }
            else
            {
                dragStraight = false;
            }

            //change rotation
            if (Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.RightArrow))
            {
                increaseRotation += 90.0f;
            }
            if (Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.LeftArrow))
            {
                increaseRotation -= 90.0f;
            }


            if (picked)
            {
                //create and delete obj
                Vector3 currPosition = pickedPos;
                if (dragStraight)
                {
                    currPosition = StraightPosition(currPosition, dragStartPos);
                }

                // Distance and direction are measured in the XZ plane only. When the cursor is at
                // the start, the distance is 0 and the direction is the zero vector.
                Vector3 currDealPos = currPosition;
                currDealPos.y = 0.0f;
                Vector3 dealDragStartPos = dragStartPos;
                dealDragStartPos.y = 0.0f;

                float disToStart = Vector3.Distance(currDealPos, dealDragStartPos);
                Vector3 dirToStart = Vector3.Normalize(currDealPos - dealDragStartPos);

                float currentlenX = sourceObj.transform.localScale.x;
                float currentlenZ = sourceObj.transform.localScale.z;

                // A yaw that is a multiple of 180 (0, 180, -180, 360) keeps the X step; 90 or 270
                // uses the Z step. Each is scaled by the absolute local scale, so a mirrored scale
                // of -1 still gives a positive length.
                float objLen = increaseRotation % 180.0f == 0.0f ? prefabLenX * Mathf.Abs(currentlenX) : prefabLenZ * Mathf.Abs(currentlenZ);
                // Rounds up: a distance of 7 with a step of 3 gives 3 copies, a row length of 9
                // and endPos 9 units from the start. A distance of 0 gives 0 copies and empties
                // the list.
                objNum = Mathf.CeilToInt(disToStart / objLen);
                float realDistanceToStart = objNum * objLen;
                Vector3 endPos = dragStartPos + dirToStart * realDistanceToStart;

                // New clones are appended at the start position, and surplus clones are removed
                // from the front of the list.
                if (objNum > dragObjList.Count)
                {
                    IncreaseObjList(objNum - dragObjList.Count, dragObjList, dragStartPos);
                }
                else if (objNum < dragObjList.Count)
                {
                    DecreaseObjList(dragObjList.Count - objNum, dragObjList);
                }

                Vector3 up = Vector3.up;
                // forward is horizontal and perpendicular to the drag, and clones face it plus
                // increaseRotation. A zero drag direction gives a zero cross product and leaves
                // the rotation as identity.
                Vector3 forward = Vector3.Cross(dirToStart, up);
                forward.Normalize();

                Quaternion rotationDelta = Quaternion.identity;
                if (!forward.Equals(Vector3.zero))
                {
                    rotationDelta = Quaternion.LookRotation(forward, up) * Quaternion.AngleAxis(increaseRotation, Vector3.up);
                }

                Vector3 horDelta = rotationDelta * new Vector3(0.0f, 0.0f, 0.0f);

                // Clone i sits at fraction i/count between the start and endPos: 3 clones over 9
                // units land at 0, 3 and 6, so endPos itself stays empty.
                for (int i = 0; i < dragObjList.Count; i++)
                {
                    GameObject go = dragObjList[i];
                    float lerpValue = (float)i / (float)dragObjList.Count;
                    Vector3 pos = Vector3.Lerp(dragStartPos, endPos, lerpValue);

                    Vector3 finalPos = horDelta + pos;
                    finalPos.y = sourceObj.transform.position.y;

                    go.transform.position = finalPos;

                    go.transform.rotation = rotationDelta;
                }

                if (dragObjList.Count >= 2)
                {
                    objDis = (dragObjList[0].transform.position - dragObjList[1].transform.position).magnitude;
                }
                else
                {
                    objDis = 0.0f;
                }
            }
        }

        void OnGUI()
        {
            Event e = Event.current;
            // A left click applies and a right click cancels, and both change to SelectState. A
            // middle click is only consumed; Use stops other GUI code handling the click.
            if (e.isMouse && e.type == UnityEngine.EventType.MouseDown)
            {
                if (e.button == 0)
                {
                    applyDrag = true;
                    StateManager.Instance.ChangeState(typeof(SelectState).Name);
                }
                else if (e.button == 1)
                {
                    applyDrag = false;
                    StateManager.Instance.ChangeState(typeof(SelectState).Name);
                }
                else if (e.button == 2)
                {
                }
                e.Use();
            }

            if (picked && objNum >= 0)
            {
                string tip = Language.get("数量：") + objNum.ToString();
                if (objDis > 0.0f)
                {
                    // Spacing is shown with two decimals, and only when two or more clones exist.
                    tip = tip + Language.get("   间距：") + objDis.ToString("F2");
                }
                TooltipPanel.Instance.ToolTip = tip;
            }
        }

        private void ApplyBatch()
        {
            // All changes sit between Begin and Commit of one "Apply Batch" group. The source is
            // moved by CmdTranslate to clone 0's pose and shown again. Each other clone's pose is
            // cloned as a Placement/Facade or a PlacementGroup, and the temporary clones are
            // destroyed.
            if (applyDrag && dragObjList.Count > 0)
            {
                BaseObject ba = ObjectManager.Instance.FindObject(sourceObj.ParentObject.ID);

                CommandManager.Instance.Begin("Apply Batch");
                int maxIdx = dragObjList.Count - 1;
                float distance = dragObjList[0].transform.position.x - dragObjList[maxIdx].transform.position.x;
                List<BaseObject> objList = new List<BaseObject>();

                CommandManager.Instance.Execute(new CmdTranslate(sourceObj, dragObjList[0].transform.position, dragObjList[0].transform.rotation));
                sourceObj.gameObject.SetActive(true);
                objList.Add(sourceObj);

                Destroy(dragObjList[0]);
                for (int i = 1; i < dragObjList.Count; i++)
                {
                    GameObject go = dragObjList[i];
                    Vector3 pos = go.transform.position;
                    pos.y = sourceObj.transform.position.y;

                    Quaternion rot = go.transform.rotation;

                    // Poses are converted into the source parent's local space before cloning: the
                    // position through InverseTransformPoint and the rotation multiplied by the
                    // inverse of the parent's rotation.
                    Vector3 dstPos = ba.transform.InverseTransformPoint(pos);
                    Quaternion dstRot = rot * Quaternion.Inverse(ba.transform.rotation);
                    Vector3 dstScale = sourceObj.transform.localScale;

                    if (sourceObj.CompareTag("Placement") || sourceObj.CompareTag("Facade"))
                    {
                        // Placement and Facade clones go under the current FloorPlan, or the
                        // current Building when no FloorPlan is current.
                        BaseObject parentObj = Dranonor.FloorPlan.current;
                        if (parentObj == null)
                        {
                            parentObj = Dranonor.Building.current;
                        }
                        Dranonor.Placement pl = sourceObj as Dranonor.Placement;
                        CmdClonePlacement cmd = new CmdClonePlacement(pl, dstPos, dstRot, dstScale, parentObj);
                        CommandManager.Instance.Execute(cmd);
                        Dranonor.Placement newPl = cmd.GetResult();
                        if (DeployManager.Instance && DeployManager.Instance.IsDeploying)
                        {
                            SceneLoader.Instance.GetDisplaySetting().SetPickable(newPl.ID, true);
                        }
                        Selector.Instance.AddCandidate(newPl);
                        objList.Add(newPl);
                    }
                    else if (sourceObj.CompareTag("PlacementGroup"))
                    {
                        Dranonor.PlacementGroup pg = sourceObj as Dranonor.PlacementGroup;
                        CmdCloneGroup cmd = new CmdCloneGroup(pg, dstPos, dstRot, dstScale);
                        CommandManager.Instance.Execute(cmd);
                        BaseObject newPg = cmd.GetResult();
                        Selector.Instance.AddCandidate(newPg);
                        objList.Add(newPg);
                    }

                    Destroy(go);
                }
                dragObjList.Clear();
                // The selection of the source and all clones is executed inside the same group,
                // before Commit.
                CommandManager.Instance.Execute(new CmdSelectList(objList));
                CommandManager.Instance.Commit();
                // After the commit, during deployment, each object is reported to DeployManager
                // and one DeployObjects event carries the whole list.
                if (DeployManager.Instance && DeployManager.Instance.IsDeploying)
                {
                    for (int i = 0; i < objList.Count; i++)
                    {
                        DeployManager.Instance.OnCreateObject(objList[i]);
                    }
                    EventManager.Instance.FireEvent(null, Dranonor.EventType.DeployObjects, new EventParamsDeployObjects(objList));
                }
            }
            else
            {
                // Cancel path, also taken when no clones exist: the source reappears unchanged and
                // the clones are dropped.
                sourceObj.gameObject.SetActive(true);
                for (int i = 0; i < dragObjList.Count; i++)
                {
                    GameObject go = dragObjList[i];
                    Destroy(go);
                }
                dragObjList.Clear();
            }
        }

        private void IncreaseObjList(int addObjNum, List<GameObject> dragObjList, Vector3 dragStartPos)
        {
            for (int i = 0; i < addObjNum; i++)
            {
                // The source is inactive at this point, so each clone is activated explicitly. Its
                // layer is set to "Ignore Raycast" so physics rays pass through it, and it is
                // parented under this component's object.
                GameObject go = Instantiate(sourceObj.gameObject, dragStartPos, Quaternion.identity) as GameObject;
                go.SetActive(true);
                go.name = "TempObject";
                go.tag = sourceObj.tag;
                ObjectUtil.SetLayerRecursively(go, "Ignore Raycast");
                go.transform.parent = gameObject.transform;

                dragObjList.Add(go);
            }
        }

        private void DecreaseObjList(int removeObjNum, List<GameObject> dragObjList)
        {
            for (int i = 0; i < removeObjNum; i++)
            {
                if (i >= dragObjList.Count)
                {
                    break;
                }

                GameObject go = dragObjList[i];

                // Destroy runs at frame end, so the clone is detached first to leave the hierarchy
                // immediately.
                go.transform.parent = null;
                Destroy(go);
            }

            dragObjList.RemoveRange(0, removeObjNum);  //去掉前removeObjNum个
        }

        private bool Pick()
        {
            Vector3 mousePosition = Input.mousePosition;
            mousePosition.z = 0.0f;
            Ray pickRay = Camera.main.ScreenPointToRay(mousePosition);
            // The plane is normally y = 0. When a FloorPlan is current, Plane(up, -Offset) puts it
            // at y = Offset; for example, Offset 3 gives y = 3. A ray that misses the plane sets
            // picked false, and Update then leaves the clones where they are.
            Plane measurePlane = new Plane(Vector3.up, 0.0f);
            if (Dranonor.FloorPlan.current)
            {
                measurePlane = new Plane(Vector3.up, -Dranonor.FloorPlan.current.Offset);
            }
            float distance = 0.0f;
            if (measurePlane.Raycast(pickRay, out distance))
            {
                pickedPos = pickRay.GetPoint(distance);
                picked = true;
            }
            else
            {
                picked = false;
            }
            return picked;
        }
    }
}
