/*
 * Building component that loads its floor plans, facades and placement groups from JSON and can
 * pull its floor plans apart for viewing. Expanding first records each plan's world position by
 * ID. It then raises plans by ExpandHeight per floor or lines them up side by side along an axis,
 * either at once or through iTween tweens, and can fly the orbit camera to frame the result.
 * Folding moves the plans back to the recorded positions. The animFinish flag blocks a new expand
 * or fold while tweens run. OnAnimComplete clears it, passes every placement and group to
 * VideoProbe and fires a one-shot callback. Snapshot and Recover save and restore the expanded
 * state, and recoverState reports when a restore has finished.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Dranonor;

namespace QuameLor
{
    public class Building : Dranonor.Building
    {
        public delegate void AnimEndDelegate();

        /// <summary>
        /// True when no tween is running; expand and fold calls are refused while it is false.
        /// </summary>
        private bool animFinish = true;
        private Bounds orgBounds;
        private AnimEndDelegate animEndCallback;
        private bool expanded = false;
        /// <summary>
        /// World position of each plan keyed by plan ID, captured just before expanding and read by
        /// both fold methods.
        /// </summary>
        private Dictionary<string, Vector3> orgPlanPosDic = new Dictionary<string, Vector3>();
        /// <summary>
        /// Recovery progress: ok means done, recovering means an animated change started by Recover
        /// is still pending.
        /// </summary>
        private string recoverState;

        public Building()
        {

        }

        [Obsolete]
        public void FolidingPlansWithoutAnim() { FoldingPlansWithoutAnim(); }

        void Awake()
        {
            // Creates FloorPlans and Facades child roots at the building's local origin.
            planRoot = new GameObject("FloorPlans").transform;
            planRoot.parent = this.transform;
            planRoot.localPosition = Vector3.zero;

            facadeRoot = new GameObject("Facades").transform;
            facadeRoot.parent = this.transform;
            facadeRoot.localPosition = Vector3.zero;
        }

        protected override void NotifyParentChanged()
        {
            // Expects the new parent to be a World: the transform moves under its buildingRoot and
            // the building is appended to its buildingList.
            World world = parentObject as World;
            this.transform.parent = world.buildingRoot;
            world.buildingList.Add(this);
        }

        public override bool IsExpanded
        {
            get { return expanded; }
        }

        private static float expandHeight = -1;
        public static float ExpandHeight
        {
            get
            {
                // -1 marks an unset value, so the height defaults to twice
                // FloorPlan.DefaultHeight, and assigning -1 restores that default.
                if (expandHeight == -1) return Dranonor.FloorPlan.DefaultHeight * 2;
                else return expandHeight;
            }
            set { expandHeight = value; }
        }

        public void LoadSelfJson(LitJson.JsonData jsonData)
        {
            // Runs the base loader first, then reads this building's camera, transform,
            // visibility, facades and groups; unlike the LoadJson override it creates no floor
            // plans and leaves IsLoadedChildren unset.
            base.LoadJson(jsonData);

            if (jsonData.Inst_Object.ContainsKey("camInfo") && jsonData.Inst_Object["camInfo"].IsArray)
            {
                // camInfo holds two vectors; an array with more than two entries overflows it and
                // throws.
                camInfo = new Vector3[2];
                LitJson.JsonData o = jsonData["camInfo"];
                for (int i = 0; i < o.Count; i++)
                {
                    camInfo[i] = StringConverter.ParseVector3(o[i].ToString());
                }
            }

            if (jsonData.Inst_Object.ContainsKey("vol")) volume = StringConverter.ParseVector3(jsonData["vol"].ToString());

            // pos is read without a key check, so the JSON must contain it.
            pos = StringConverter.ParseVector3(jsonData["pos"].ToString());
            if (jsonData.Inst_Object.ContainsKey("rot"))
                rot = StringConverter.ParseQuaternion(jsonData["rot"].ToString());

            // calRotAngle stays true only when no explicit angle is supplied.
            rotAngle = 0;
            calRotAngle = true;
            if (jsonData.Inst_Object.ContainsKey("angle"))
            {
                rotAngle = float.Parse(jsonData["angle"].ToString());
                calRotAngle = false;
            }
            if (jsonData.ContainsKey("show"))
                this.StructShow = bool.Parse(jsonData["show"].ToString());

            if (jsonData.ContainsKey("facades"))
            {
                foreach (KeyValuePair<string, LitJson.JsonData> kp in jsonData["facades"].Inst_Object)
                {
                    string name = kp.Key.ToString();
                    LitJson.JsonData sub_json = kp.Value;

                    // Each key becomes the child's name; the child is created with this building
                    // as parent and then fills itself from its own JSON.
                    Dranonor.Facade facade = ObjectManager.Instance.CreateObject<Dranonor.Facade>(name, this);
                    facade.LoadJson(sub_json);
                }
            }
            if (jsonData.ContainsKey("group"))
            {
                foreach (KeyValuePair<string, LitJson.JsonData> kp in jsonData["group"].Inst_Object)
                {
                    string name = kp.Key.ToString();
                    LitJson.JsonData sub_json = kp.Value;

                    Dranonor.PlacementGroup facade = ObjectManager.Instance.CreateObject<Dranonor.PlacementGroup>(name, this);
                    facade.LoadJson(sub_json);
                }
            }
        }
        public override void LoadJson(LitJson.JsonData jsonData)
        {
            // Reads transform data, creates one FloorPlan per entry of the required plans object,
            // then camera, visibility, facades and groups, and finally marks the children as
            // loaded.
            if (jsonData.Inst_Object.ContainsKey("vol")) volume = StringConverter.ParseVector3(jsonData["vol"].ToString());
            pos = StringConverter.ParseVector3(jsonData["pos"].ToString());
            if (jsonData.Inst_Object.ContainsKey("rot"))
                rot = StringConverter.ParseQuaternion(jsonData["rot"].ToString());

            rotAngle = 0;
            calRotAngle = true;
            if (jsonData.Inst_Object.ContainsKey("angle"))
            {
                rotAngle = float.Parse(jsonData["angle"].ToString());
                calRotAngle = false;
            }

            foreach (KeyValuePair<string, LitJson.JsonData> kp in jsonData["plans"].Inst_Object)
            {
                string name = kp.Key.ToString();
                LitJson.JsonData sub_json = kp.Value;

                FloorPlan plan = ObjectManager.Instance.CreateObject<FloorPlan>(name, this);
                plan.LoadJson(sub_json);
            }

            if (jsonData.Inst_Object.ContainsKey("camInfo") && jsonData.Inst_Object["camInfo"].IsArray)
            {
                camInfo = new Vector3[2];
                LitJson.JsonData o = jsonData["camInfo"];
                for (int i = 0; i < o.Count; i++)
                {
                    camInfo[i] = StringConverter.ParseVector3(o[i].ToString());
                }
            }

            if (jsonData.ContainsKey("show"))
                this.StructShow = bool.Parse(jsonData["show"].ToString());

            if (jsonData.ContainsKey("facades"))
            {
                foreach (KeyValuePair<string, LitJson.JsonData> kp in jsonData["facades"].Inst_Object)
                {
                    string name = kp.Key.ToString();
                    LitJson.JsonData sub_json = kp.Value;

                    Dranonor.Facade facade = ObjectManager.Instance.CreateObject<Dranonor.Facade>(name, this);
                    facade.LoadJson(sub_json);
                }
            }
            if (jsonData.ContainsKey("group"))
            {
                foreach (KeyValuePair<string, LitJson.JsonData> kp in jsonData["group"].Inst_Object)
                {
                    string name = kp.Key.ToString();
                    LitJson.JsonData sub_json = kp.Value;

                    Dranonor.PlacementGroup facade = ObjectManager.Instance.CreateObject<Dranonor.PlacementGroup>(name, this);
                    facade.LoadJson(sub_json);
                }
            }

            IsLoadedChildren = true;
        }

        private void ExpandPlansByVertical(Vector3 offset, bool enableAnim, bool autoFlyCamera)
        {
            // Without animation nothing calls OnAnimComplete, so animFinish is set to true right
            // away. With animation it stays false until a tween finishes.
            animFinish = !enableAnim;
            List<Dranonor.FloorPlan> plans = this.planList;
            float radius = 0;

            Bounds totalBounds = new Bounds();
            // A default Bounds sits at the origin, so its center is moved to the first plan before
            // any encapsulation; otherwise the world origin would be pulled into the frame.
            bool init = true;
            for (int i = 0; i < plans.Count; ++i)
            {
                FloorPlan plan = plans[i] as FloorPlan;

                plan.CalBounds();
                if (init)
                {
                    totalBounds.center = plan.ValidBounds.center;
                    init = false;
                }
                totalBounds.Encapsulate(plan.ValidBounds);
                // Floor i rises by i times ExpandHeight, plus offset; with ExpandHeight 6, floor 0
                // stays level and floor 2 goes up 12.
                Vector3 toPos = plan.transform.position + new Vector3(0, ExpandHeight * i, 0) + offset;
                if (enableAnim)
                {
                    MoveObjByAnim(plan.gameObject, toPos);
                }
                else
                {
                    plan.transform.position = toPos;
                }
            }

            float height = 0;
            if (ExpandHeight == -1)
            {
                height = plans[plans.Count - 1].transform.position.y + plans[plans.Count - 1].Height * (plans.Count - 1) * 3;
            }
            else
            {
                // Stacked height is every floor's height plus one ExpandHeight gap between
                // neighbours: three floors of height 3 with gap 6 give 3+6+3+6+3 = 21, and the
                // camera aims at y 10.5.
                for (int i = 0; i < plans.Count; ++i)
                {
                    if (i == plans.Count - 1)
                        height += plans[i].Height;
                    else
                        height += plans[i].Height + ExpandHeight;
                }
            }
            // Saved before the height is stretched, so FoldingPlans can frame the folded building.
            orgBounds = new Bounds(totalBounds.center, totalBounds.size);
            Vector3 totalSize = totalBounds.size;
            totalSize.y = height;
            totalBounds.size = totalSize;
            Vector3 cameraPos = totalBounds.center;
            cameraPos.y = height / 2.0f;
            radius = totalBounds.extents.magnitude;
            if (autoFlyCamera)
                FitBestView(cameraPos, radius, new Vector3(-1, 0.5f, -1.5f));

            expanded = true;
        }
        private void ExpandPlansByHorizontal(ExpandType type, Vector3 offset, bool enableAnim, bool autoFlyCamera)
        {
            List<Dranonor.FloorPlan> plans = this.planList;
            // With fewer than two plans nothing moves and expanded stays false, although
            // ExpandPlans has already recorded positions and will store the callback.
            if (plans.Count < 2)
                return;
            animFinish = !enableAnim;
            float radius = 0;

            Bounds totalBounds = new Bounds();
            bool init = true;
            Vector3 step = Vector3.zero;
            Vector3 result = Vector3.zero;

            if (plans.Count != 0)
                plans[0].CalBounds();
            for (int i = 1; i < plans.Count; ++i)
            {
                FloorPlan plan = plans[i] as FloorPlan;
                plan.CalBounds();

                Vector3 preVectCenter = plans[i - 1].transform.position;
                Bounds preVB = plans[i - 1].ValidBounds;
                Vector3 preVC = preVB.center;
                Vector3 preVXR = preVC + new Vector3(preVB.size.x / 2, 0, 0);
                Vector3 preVXL = preVC + new Vector3(-preVB.size.x / 2, 0, 0);
                Vector3 preVZR = preVC + new Vector3(0, 0, preVB.size.z / 2);
                Vector3 preVZL = preVC + new Vector3(0, 0, -preVB.size.z / 2);

                Vector3 vectCenter = plan.transform.position;
                Bounds vB = plan.ValidBounds;
                Vector3 vC = plan.ValidBounds.center;
                Vector3 vXR = vC + new Vector3(vB.size.x / 2, 0, 0);
                Vector3 vXL = vC + new Vector3(-vB.size.x / 2, 0, 0);
                Vector3 vZR = vC + new Vector3(0, 0, vB.size.z / 2);
                Vector3 vZL = vC + new Vector3(0, 0, -vB.size.z / 2);


                if (init)
                {
                    totalBounds.center = plan.ValidBounds.center;
                    init = false;
                }
                totalBounds.Encapsulate(plan.ValidBounds);

                // Each later plan is pushed by the distance between its near edge and the previous
                // plan's far edge, and the push accumulates in step. For two 10-wide plans at the
                // same x under HorizontalByX, plan 1 moves +10 and ends up beside plan 0.
                if (type == ExpandType.HorizontalByZ)
                {
                    Vector3 offsetZ = vZL - preVZR;
                    step.z += Mathf.Abs(offsetZ.z);
                }
                else if (type == ExpandType.HorizontalByMinusZ)
                {
                    Vector3 offsetMinusZ = vZR - preVZL;
                    step.z -= Mathf.Abs(offsetMinusZ.z);
                }
                else if (type == ExpandType.HorizontalByMinusX)
                {
                    Vector3 offsetMinusX = vXR - preVXL;
                    step.x -= Mathf.Abs(offsetMinusX.x);
                }
                else if (type == ExpandType.HorizontalByX)
                {
                    Vector3 offsetX = vXL - preVXR;
                    step.x += Mathf.Abs(offsetX.x);
                }

                // offset is added once per plan, so plan i carries i times offset on top of the
                // edge gaps.
                step += offset;
                Vector3 toPos = plan.transform.position + step;
                if(i == plans.Count -1)
                {
                    result = toPos;
                }
                if (enableAnim)
                {
                    MoveObjByAnim(plan.gameObject, toPos);
                }
                else
                {
                    plan.transform.position = toPos;
                }
            }
            orgBounds = new Bounds(totalBounds.center, totalBounds.size);
            // Adding the last plan's target stretches the frame toward the far end of the row; the
            // radius is then cut to 0.7 of the half-diagonal.
            totalBounds.Encapsulate(result);
            Vector3 cameraPos = totalBounds.center;

            radius = totalBounds.extents.magnitude * 0.7f;
            if (autoFlyCamera)
                FitBestView(cameraPos, radius, new Vector3(-1, 0.5f, -1.5f));

            expanded = true;
        }
        public void ExpandPlans(ExpandType type, Vector3 offset, bool enableAnim, bool autoFlyCamera, AnimEndDelegate callback)
        {
            // Refused while the plans are already expanded or a previous tween is still running.
            if (expanded || !animFinish)
                return;
            orgPlanPosDic.Clear();
            for (int i = 0; i < planList.Count; ++i)
            {
                // Dictionary.Add throws if two plans share an ID.
                orgPlanPosDic.Add(planList[i].ID, planList[i].transform.position);
            }

            if (type == ExpandType.Vertical)
            {
                ExpandPlansByVertical(offset, enableAnim, autoFlyCamera);
            }
            else
            {
                ExpandPlansByHorizontal(type, offset, enableAnim, autoFlyCamera);
            }

            // Stored after the move starts. Without animation no tween reports completion, so the
            // callback waits for a later OnAnimComplete.
            animEndCallback = callback;

        }

        public override void ExpandPlans()
        {
            ExpandPlans(null);
        }

        public void ExpandPlans(AnimEndDelegate callback)
        {
            // Default expansion is vertical with no offset, animated, with a camera fly-in.
            ExpandPlans(ExpandType.Vertical, Vector3.zero, true, true, callback);
        }

        public override void ExpandPlansWithoutAnim()
        {
            // Instant vertical spread with no offset and no camera move; unlike the animated path
            // it leaves orgBounds and animFinish unchanged.
            if (expanded || !animFinish)
                return;
            orgPlanPosDic.Clear();
            for (int i = 0; i < planList.Count; ++i)
            {
                orgPlanPosDic.Add(planList[i].ID, planList[i].transform.position);
            }

            List<Dranonor.FloorPlan> plans = this.planList;

            Bounds totalBounds = new Bounds();
            bool init = true;
            for (int i = 0; i < plans.Count; ++i)
            {
                FloorPlan plan = plans[i] as FloorPlan;
                plan.CalBounds();
                if (init)
                {
                    totalBounds.center = plan.ValidBounds.center;
                    init = false;
                }
                totalBounds.Encapsulate(plan.ValidBounds);
                Vector3 toPos = plan.transform.position + new Vector3(0, ExpandHeight * i, 0);
                plan.gameObject.transform.position = toPos;
            }
            expanded = true;
        }

        public void FoldingPlansWithoutAnim()
        {
            // Restores the recorded positions without checking expanded; a plan whose ID was not
            // recorded makes the dictionary lookup throw.
            List<Dranonor.FloorPlan> plans = this.planList;

            for (int i = 0; i < plans.Count; ++i)
            {
                FloorPlan plan = plans[i] as FloorPlan;

                Vector3 toPos = orgPlanPosDic[plan.ID];
                plan.gameObject.transform.position = toPos;
            }
            expanded = false;
        }

        public override void FoldingPlans()
        {
            FoldingPlans(null);
        }

        public void FoldingPlans(AnimEndDelegate callback)
        {
            if (!expanded || !animFinish)
                return;
            // Blocks any further expand or fold until a tween reports completion.
            animFinish = false;
            List<Dranonor.FloorPlan> plans = this.planList;

            for (int i = 0; i < plans.Count; ++i)
            {
                FloorPlan plan = plans[i] as FloorPlan;
                Vector3 toPos = orgPlanPosDic[plan.ID];
                MoveObjByAnim(plan.gameObject, toPos);
            }

            Bounds totalBounds = orgBounds;

            // Frames orgBounds, the extent saved by the last expand that went through ExpandPlans.
            FitBestView(totalBounds.center, totalBounds.extents.magnitude, new Vector3(-1, 0.5f, -1.5f));
            // Set to false at once, while the plans are still moving back.
            expanded = false;

            animEndCallback = callback;
        }

        void MoveObjByAnim(GameObject obj, Vector3 pos)
        {
            // One-second easeInOutQuad move that does not loop. On completion iTween sends
            // OnAnimComplete to this building's GameObject, once for each moved plan.
            iTween.MoveTo(obj, iTween.Hash("position", pos, "time", 1, "delay", 0, "oncomplete", "OnAnimComplete", "oncompletetarget", gameObject, "looptype", iTween.LoopType.none, "easetype", iTween.EaseType.easeInOutQuad));
        }

        public void FitBestView(Bounds bounds, Vector3 offsetFactor)
        {
            FitBestView(bounds.center, bounds.extents.magnitude, offsetFactor);
        }

        public void FitBestView(Vector3 c, float r, Vector3 offsetFactor)
        {
            Vector3 cameraPos = c;
            float radius = r;

            // The camera sits at center plus radius times offsetFactor and looks at the center
            // over one second; center (0,5,0), radius 10 and factor (-1,0.5,-1.5) give
            // (-10,10,-15).
            Vector3 v = new Vector3(cameraPos.x + radius * offsetFactor.x, cameraPos.y + radius * offsetFactor.y, cameraPos.z + radius * offsetFactor.z);

            OrbitCamera.Instance.FlyTo(v, cameraPos, 1.0f, null);
        }

        public void OnAnimComplete()
        {
            // Called once for each finished plan tween, so the first call sets the flag and fires
            // the callback, and later calls find the callback cleared.
            animFinish = true;

            Queue<Dranonor.BaseObject> bList = new Queue<Dranonor.BaseObject>();
            for (int i = 0; i < planList.Count; ++i)
            {
                for (int j = 0; j < planList[i].placementList.Count; j++)
                    bList.Enqueue(planList[i].placementList[j]);
                for (int j = 0; j < planList[i].groupList.Count; j++)
                    bList.Enqueue(planList[i].groupList[j]);
            }
            // Every placement and group on every floor plan goes to VideoProbe after the move.
            VideoProbe.ProcessVideoProbe(bList);

            if (animEndCallback != null)
                animEndCallback();
            animEndCallback = null;

            //recove
            if (recoverState != "ok")
                recoverState = "ok";
        }

        public LitJson.JsonData Snapshot()
        {
            LitJson.JsonData jd = new LitJson.JsonData();
            jd["id"] = ID;
            // Recover later compares against this ID and expanded flag.
            jd["expand"] = IsExpanded;

            return jd;
        }

        public void Recover(LitJson.JsonData data)
        {
            recoverState = "recovering";
            // Acts only when this building is the level's current object and the snapshot has the
            // same ID; otherwise recovery counts as done at once.
            if (LevelManager.Instance.CurBaseObj == this)
            {
                string recoverID = data["id"].ToString();
                if (recoverID == ID)
                {
                    bool isExpand = bool.Parse(data["expand"].ToString());
                    // A different state starts an animated expand or fold and leaves recoverState
                    // as recovering until OnAnimComplete; a matching state finishes at once.
                    if (isExpand != IsExpanded)
                    {
                        if (isExpand) ExpandPlans();
                        else FoldingPlans();
                    }
                    else
                    {
                        recoverState = "ok";
                    }
                    return;
                }
            }
            recoverState = "ok";
        }

        public bool IsRecoverOk()
        {
            // Callers can poll this after Recover to wait for the animation to finish.
            return recoverState == "ok";
        }

        public void RecoverClear(LitJson.JsonData data)
        {
        }
    }
}
