/*
 * Represents a group of scene objects that it owns by ID and that are rebuilt, saved, cloned and
 * snapshotted as one unit; it also gives scripts calls for moving, styling and animating the whole
 * group. Loading, cloning and memento restoring only record a pending local transform and the
 * child IDs, and set a flag. A later Build applies that transform, attaches each child to the
 * group and builds the children once. childIDs is resolved through the object manager on each use,
 * while groupList and placementList hold the subgroups and placements that styling calls recurse
 * through. Scale is the transform's local scale plus an offset kept in beforeCombineScale, and
 * save, clone and snapshot all use that combined value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Scorpio;
using Jurassic;

using Jurassic.Library;
using LitJson;


namespace Dranonor
{
    public class PlacementGroup : BaseObject
    {
        /// <summary>
        /// Pending local position, rotation and scale; they are written by BuildParam, LoadJson,
        /// Clone and memento Restore, and reach the transform only when Build runs.
        /// </summary>
        protected Vector3 m_pos;
        protected Quaternion m_rot;
        protected Vector3 m_scl;

        /// <summary>
        /// IDs of the objects this group owns; Clear destroys them, and SaveJson, Clone and the
        /// memento walk them to carry each child along.
        /// </summary>
        public List<string> childIDs;

        public string description;

        /// <summary>
        /// Subgroups whose parent is this group; a child group adds itself here in
        /// NotifyParentChanged and removes itself in BeforeParentChanged.
        /// </summary>
        public List<PlacementGroup> groupList;
        public List<Placement> placementList;

        /// <summary>
        /// Set by LoadJson, Clone and memento Restore so that the next Build also builds every
        /// child; Build clears it so children are built only once per load.
        /// </summary>
        bool needBuildChild;

        /// <summary>
        /// Extra game objects shown, hidden and highlighted with the group; OnSelect and OnDeselect
        /// read a BaseObject component from each of them.
        /// </summary>
        public List<GameObject> combineGroupObjList;

        /// <summary>
        /// Offset added to the transform's local scale wherever the group's scale is reported or
        /// stored; it stays at one unless something else sets it, so it then has no effect.
        /// </summary>
        Vector3 beforeCombineScale;

        /// <summary>
        /// Starts as the identity transform; holdPos overwrites initPos with the current world
        /// position.
        /// </summary>
        public Vector3 initPos;
        public Quaternion initRot;
        public Vector3 initScale;

        /// <summary>
        /// Rigidbody added on demand by addGravity or addForce and shared by both, so repeated
        /// calls reuse one component.
        /// </summary>
        Rigidbody rigidbodyCache;


        public PlacementGroup()
        {
            initPos = Vector3.zero;
            initRot = Quaternion.identity;
            initScale = Vector3.one;

            m_pos = Vector3.zero;
            m_rot = Quaternion.identity;
            m_scl = Vector3.one;

            childIDs = new List<string>();

            groupList = new List<PlacementGroup>();
            placementList = new List<Placement>();

            combineGroupObjList = new List<GameObject>();

            beforeCombineScale = Vector3.one;

        }

        public override string Cls
        {
            get { return "PlacementGroup"; }
        }

        public override int ClsID
        {
            get
            {
                return 4;
            }
        }

        public override string TagString
        {
            get
            {
                return "PlacementGroup";
            }
        }

        /// <summary>
        /// Adds the stored offset to the transform scale; for example, localScale (2,1,1) with
        /// beforeCombineScale (1.5,1,1) gives (2.5,1,1), and with the offset at one it returns
        /// localScale unchanged.
        /// </summary>
        public Vector3 LocalScale
        {
            get
            {
                return transform.localScale + beforeCombineScale - Vector3.one;
            }
        }

        void Awake()
        {
        }

        /// <summary>
        /// The snapshot records the local transform, the combined scale and a nested snapshot of
        /// every child, so the whole subtree can be rebuilt from it.
        /// </summary>
        public override IMemento CreateMemento()
        {
            IMemento mem = new PlacementGroupMemento(this);
            return mem;
        }

        public override void RestoreMemento(IMemento mem)
        {
            // The memento must be a PlacementGroupMemento; any other type makes the cast yield
            // null.
            var mg = mem as PlacementGroupMemento;
            mg.Restore(this);
        }

        /// <summary>
        /// Selection spreads to every child that still resolves by ID and to each combined object,
        /// which is highlighted in yellow.
        /// </summary>
        public override void OnSelect()
        {
            base.selected = true;

            for (int i = 0; i < childIDs.Count; i++)
            {
                BaseObject obj = manager.FindObject(childIDs[i]);
                if (obj != null)
                {
                    obj.OnSelect();
                }

            }

            for (int i = 0; i < combineGroupObjList.Count; i++)
            {
                var obj = combineGroupObjList[i].GetComponent<BaseObject>();
                obj.OnSelect(Color.yellow);
            }
        }

        /// <summary>
        /// Mirrors OnSelect: clears the flag, then deselects resolvable children and every combined
        /// object.
        /// </summary>
        public override void OnDeselect()
        {
            base.selected = false;
            for (int i = 0; i < childIDs.Count; i++)
            {
                BaseObject obj = manager.FindObject(childIDs[i]);
                if (obj != null)
                {
                    obj.OnDeselect();
                }
            }

            for (int i = 0; i < combineGroupObjList.Count; i++)
            {
                var obj = combineGroupObjList[i].GetComponent<BaseObject>();
                obj.OnDeselect();
            }
        }

        /// <summary>
        /// Detaches the group from the groupList of its current parent before the parent changes;
        /// it does nothing when there is no parent, and a parent of any other class is left alone.
        /// </summary>
        protected override void BeforeParentChanged()
        {
            if (parentObject == null)
                return;

            if (parentObject.ClsID == ObjectFactory.CLSID_FLOORPLAN)
            {
                FloorPlan floorPlan = parentObject as FloorPlan;
                floorPlan.groupList.Remove(this);
            }
            else if (parentObject.ClsID == ObjectFactory.CLSID_PLACEMENTGROUP)
            {
                PlacementGroup group = parentObject as PlacementGroup;
                group.groupList.Remove(this);
            }
            else if (parentObject.ClsID == ObjectFactory.CLSID_BUILDING)
            {
                Building building = parentObject as Building;
                building.groupList.Remove(this);
            }
        }

        /// <summary>
        /// Reparents the transform under the new parent's matching root and adds the group to that
        /// parent's groupList; floor plans use placementRoot, groups their own transform, buildings
        /// facadeRoot.
        /// </summary>
        protected override void NotifyParentChanged()
        {
            if (parentObject.ClsID == ObjectFactory.CLSID_FLOORPLAN)
            {
                FloorPlan floorPlan = parentObject as FloorPlan;
                transform.parent = floorPlan.placementRoot;
                floorPlan.groupList.Add(this);
            }
            else if (parentObject.ClsID == ObjectFactory.CLSID_PLACEMENTGROUP)
            {
                PlacementGroup group = parentObject as PlacementGroup;
                transform.parent = group.transform;
                group.groupList.Add(this);
            }
            else if (parentObject.ClsID == ObjectFactory.CLSID_BUILDING)
            {
                Building building = parentObject as Building;
                transform.parent = building.facadeRoot;
                building.groupList.Add(this);
            }
        }

        /// <summary>
        /// Records the transform and builds right away, keeping the existing child IDs.
        /// </summary>
        public void BuildParam(Vector3 _pos, Quaternion _rot, Vector3 _scl)
        {
            m_pos = _pos;
            m_rot = _rot;
            m_scl = _scl;

            this.Build();
        }

        /// <summary>
        /// Replaces the child list with a copy of childs before building, so Build attaches exactly
        /// these objects.
        /// </summary>
        public void BuildParam(List<string> childs, Vector3 _pos,  Quaternion _rot, Vector3 _scl)
        {
            childIDs.Clear();
            childIDs.AddRange(childs);

            m_pos = _pos;
            m_rot = _rot;
            m_scl = _scl;

            this.Build();
        }

        /// <summary>
        /// Counts how many entries in the manager's object list carry this group's ID and returns
        /// true unless there is exactly one; zero matches also return true.
        /// </summary>
        bool DontSinglten()
        {
            int count = 0;
            for (int i = 0; i < ObjectManager.Instance.objectList.Count; i++)
            {
                var obj = ObjectManager.Instance.objectList[i];

                if(obj.ID == this.ID)
                {
                    count++;
                }
            }


            if(count == 1)
            {
                return false;
            }else
            {
                return true;
            }
            
        }


        /// <summary>
        /// The check below only logs an error and pushes a notice to the user when the manager's
        /// lookup for this ID does not return this instance or the ID is not unique; the build
        /// still goes ahead.
        /// </summary>
        public override void Build()
        {
            BaseObject orginObj =  ObjectManager.Instance.FindObject(this.ID);

            if(orginObj != this || DontSinglten())
            {
                Debug.LogError("组 ID 重复， 终于找到了问题根源！");

                InfoPushPanel.Instance.ShowInfo("组 ID 重复， 终于找到了问题根源！ 请您回忆下刚才的操作， 试试能重现不？　然后报告给开发人员！　谢谢支持！", 3);
            }


            base.Build();

            // The pending local values are applied after base.Build, so that whatever base.Build
            // does to the transform is overwritten by the stored layout.
            transform.localPosition = m_pos;
            transform.localRotation = m_rot;
            transform.localScale = m_scl;

            // Every child ID is expected to resolve here; assigning ParentObject hands the child
            // to this group.
            for (int i = 0; i < childIDs.Count; i++)
            {
                BaseObject obj = manager.FindObject(childIDs[i]);
                obj.ParentObject = this;
            }

            // Children are built only after all of them are attached and the group transform is
            // set, so each child builds under its final parent.
            if (needBuildChild)
            {
                for (int i = 0; i < childIDs.Count; i++)
                {
                    BaseObject obj = manager.FindObject(childIDs[i]);
                    obj.Build();
                }
                needBuildChild = false;
            }

            this.BuildAfterCallback();
        }

        /// <summary>
        /// Depth-first search of trans and all its descendants that stops at the first
        /// SkinnedMeshRenderer found.
        /// </summary>
        bool CheckSkinnerRenderer(Transform trans)
        {
            SkinnedMeshRenderer skin = trans.GetComponent<SkinnedMeshRenderer>();
            if (skin != null)
            {
                return true;
            }

            for (int i = 0; i < trans.childCount; i++)
            {
                Transform sub = trans.GetChild(i);
                if (CheckSkinnerRenderer(sub))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks each placement's transform tree, then recurses into subgroups, and returns true
        /// at the first skinned renderer anywhere in the group tree.
        /// </summary>
        bool IsGroupHasSkinnerRender(PlacementGroup group)
        {
            for (int i = 0; i < group.placementList.Count; i++)
            {
                if (CheckSkinnerRenderer(group.placementList[i].transform))
                {
                    return true;
                }
            }

            for (int i = 0; i < group.groupList.Count; i++)
            {
                if (IsGroupHasSkinnerRender(group.groupList[i]))
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Returns obj itself when its ClsID marks it as a floor plan; otherwise walks up
        /// ParentObject links and returns the first FloorPlan ancestor, or null when the chain ends
        /// without one.
        /// </summary>
        public FloorPlan GetFloorPlanFromParent(BaseObject obj)
        {
            if (obj.ClsID == ObjectFactory.CLSID_FLOORPLAN)
            {
                return obj as FloorPlan;
            }

            BaseObject objParent = obj.ParentObject;
            while (objParent != null)
            {
                if (objParent is FloorPlan)
                {
                    return objParent as FloorPlan;
                }
                objParent = objParent.ParentObject;
            }
            return null;
        }

        public override void Clear()
        {
            base.Clear();

            // Removes the group from its parent's groupList before the children are destroyed by
            // ID.
            this.BeforeParentChanged();

            for (int i = 0; i < childIDs.Count; i++)
            {
                ObjectManager.Instance.DestroyObject(childIDs[i]);
            }
        }

        /// <summary>
        /// The copy is created under parentObj with the source's current local position and
        /// rotation and its combined scale, so the offset in beforeCombineScale becomes part of the
        /// copy's plain scale.
        /// </summary>
        public override BaseObject Clone(string cloneId, BaseObject parentObj)
        {
            PlacementGroup newPlcGroup = ObjectManager.Instance.CreateObject<PlacementGroup>(cloneId, parentObj);

            newPlcGroup.m_pos = this.transform.localPosition;
            newPlcGroup.m_rot = this.transform.localRotation;

            //注意组外是否缩放了
            newPlcGroup.m_scl = this.transform.localScale + this.beforeCombineScale - Vector3.one;

            newPlcGroup.name = this.name;
            newPlcGroup.description = this.description;


            // Each child is cloned recursively with a fresh ID generated by the manager and
            // parented to the new group, and its new ID is appended in the same order.
            for (int i = 0; i < childIDs.Count; i++)
            {
                BaseObject baseObj = ObjectManager.Instance.FindObject<BaseObject>(childIDs[i]);


                BaseObject cloneChild = baseObj.Clone(manager.GenObjectID(), newPlcGroup);

                newPlcGroup.childIDs.Add(cloneChild.ID);
            }

            // The copy and its children are not built here; the flag makes the next Build on the
            // copy build every cloned child.
            newPlcGroup.needBuildChild = true;

            newPlcGroup.ParentObject = parentObj;

            return newPlcGroup;
        }

        public override void SaveJson(LitJson.JsonWriter jsonWriter)
        {
            base.SaveJson(jsonWriter);

            // desc is written only when non-empty, and LoadJson leaves description unchanged when
            // the key is absent.
            if (!string.IsNullOrEmpty(description))
            {
                jsonWriter.WritePropertyName("desc");
                jsonWriter.Write(this.description);
            }

            jsonWriter.WritePropertyName("pos");
            jsonWriter.Write(StringConverter.ToString(transform.localPosition));

            // rot is written only when it differs from identity by exact component comparison, and
            // LoadJson falls back to identity when it is missing.
            if (!transform.localRotation.Equals(Quaternion.identity))
            {
                jsonWriter.WritePropertyName("rot");
                jsonWriter.Write(StringConverter.ToString(transform.localRotation));
            }

            // scl is written as the combined scale and only when it may differ from one; for
            // example, localScale (2,2,2) with the offset at one is saved as (2,2,2).
            if (transform.localScale != Vector3.one || beforeCombineScale != Vector3.one)
            {
                Vector3 scale = beforeCombineScale + transform.localScale - Vector3.one;
                jsonWriter.WritePropertyName("scl");
                jsonWriter.Write(StringConverter.ToString(scale));
            }

            // Children are nested as objects keyed by their ID; child IDs that no longer resolve
            // are skipped, so the saved list can be shorter than childIDs.
            jsonWriter.WritePropertyName("clds");
            jsonWriter.WriteObjectStart();
            for (int i = 0; i < childIDs.Count; i++)
            {
                BaseObject obj = ObjectManager.Instance.FindObject(childIDs[i]);

                if(obj == null)
                {
                    continue;
                }

                jsonWriter.WritePropertyName(obj.ID);
                jsonWriter.WriteObjectStart();
                obj.SaveJson(jsonWriter);
                jsonWriter.WriteObjectEnd();
            }
            jsonWriter.WriteObjectEnd();
        }

        /// <summary>
        /// Reads back what SaveJson writes: pos and clds are expected, while desc, rot and scl are
        /// optional.
        /// </summary>
        public override void LoadJson(JsonData jsonData)
        {
            base.LoadJson(jsonData);

            if (jsonData.ContainsKey("desc"))
            {
                description = jsonData["desc"].ToString();
            }

            m_pos = StringConverter.ParseVector3(jsonData["pos"].ToString());

            m_rot = Quaternion.identity;
            if (jsonData.Inst_Object.ContainsKey("rot"))
            {
                m_rot = StringConverter.ParseQuaternion(jsonData["rot"].ToString());
            }

            m_scl = Vector3.one;
            if (jsonData.Inst_Object.ContainsKey("scl"))
            {
                m_scl = StringConverter.ParseVector3(jsonData["scl"].ToString());
            }

            // The child list is rebuilt from the file, so children listed before the load are no
            // longer tracked.
            childIDs.Clear();

            JsonData subJsonDatas = jsonData["clds"];

            foreach (KeyValuePair<string, JsonData> pair in subJsonDatas.Inst_Object)
            {
                string subId = pair.Key.ToString();
                JsonData subchildData = pair.Value;

                BaseObject obj = null;

                // The child's clsId decides which type is created: 3 makes a Placement, 4 a nested
                // PlacementGroup, 25 a VideoProbe and 27 a Facade; each is created under this
                // group with the saved key as its ID and then loads its own data.
                if ((int)subchildData["clsId"] == 3)
                {
                    var placement = ObjectManager.Instance.CreateObject<Placement>(subId, this);
                    obj = placement;
                    placement.LoadJson(subchildData);
                }
                else if ((int)subchildData["clsId"] == 4)
                {
                    var group = ObjectManager.Instance.CreateObject<PlacementGroup>(subId, this);
                    obj = group;
                    group.LoadJson(subchildData);
                }else if((int)subchildData["clsId"] == 25)
                {
                    var videoProbe = ObjectManager.Instance.CreateObject<VideoProbe>(subId, this);
                    videoProbe.LoadJson(subchildData);
                    obj = videoProbe;


                }else if((int)subchildData["clsId"] == 27)
                {
                    var facade = ObjectManager.Instance.CreateObject<Facade>(subId, this);
                    facade.LoadJson(subchildData);
                    obj = facade;
                }

                childIDs.Add(obj.ID);
            }
            // Loading only records state; the next Build applies the transform and builds the
            // children just loaded.
            this.needBuildChild = true;
        }

        /// <summary>
        /// Reaches only the subgroups and placements in groupList and placementList, setting each
        /// one's PickEnabled; objects tracked only by ID or in combineGroupObjList are untouched.
        /// </summary>
        public override void SetPickEnabled(bool bEnable)
        {
            for (int i = 0; i < groupList.Count; i++)
            {
                var group = groupList[i];
                group.PickEnabled = bEnable;
            }

            for (int i = 0; i < placementList.Count; i++)
            {
                var placement = placementList[i];
                placement.PickEnabled = bEnable;
            }

            this.isPickEnabled = bEnable;
        }

        /// <summary>
        /// Shows or hides every resolvable child and toggles each combined object with SetActive.
        /// </summary>
        public override void Show(bool bShow)
        {
            for (int i = 0; i < childIDs.Count; i++)
            {
                BaseObject baseObj = manager.FindObject(childIDs[i]);
                if (baseObj != null)
                {
                    baseObj.Show(bShow);
                }
            }

            for (int i = 0; i < combineGroupObjList.Count; i++)
            {
                combineGroupObjList[i].SetActive(bShow);
            }
        }

        //********************JS属性
        //custom
        //组的子构件信息
        public Jurassic.Library.ArrayInstance Children
        {
            get
            {
                ArrayInstance objs = null;
                if (objs == null)
                {
                    // A new array is built on each read: placements take indices 0 to n-1 and
                    // subgroups follow; for example, 2 placements and 3 groups put the groups at
                    // indices 2, 3 and 4.
                    objs = JSManager.Instance.engine.Array.Construct();
                    for (uint i = 0; i < placementList.Count; i++)
                    {
                        objs.SetPropertyValue(i, placementList[(int)i].jsObject, false);
                    }
                    for (uint i = 0; i < groupList.Count; i++)
                    {
                        objs.SetPropertyValue((uint)placementList.Count + i, groupList[(int)i].jsObject, false);
                    }
                }
                return objs;
            }
        }

        //读写
        //组的位置
        public Vector3 pos
        {
            get
            {
                return getPosition();
            }

            set
            {
                setPosition(value);
            }
        }

        //读写 
        //组的旋转
        public Quaternion rot
        {
            get
            {
                return getRotation();
            }
            set
            {
                setRotation(value);
            }
        }
        //只读
        //组中心点坐标
        public Vector3 center
        {
            get
            {
                return getPosition();
            }
        }
        //只读
        //组尺寸
        public Vector3 size
        {
            // Extent of the bounds that ObjectUtil computes for the group's game object, in world
            // units.
            get
            {
                Bounds b = ObjectUtil.CalculateBounds(this.gameObject);
                return b.size;
            }
        }
        //只读
        //组的子孙构件信息
        public List<Placement> children
        {
            get
            {
                List<Placement> plcList = new List<Placement>(this.placementList);
                for (int i = 0; i < this.groupList.Count; i++)
                {
                    plcList.AddRange(this.groupList[i].children);
                }
                return plcList;
            }
        }
        //********************JS接口
        //custom
        //设置位置
        //@param  p  Vector3类型
        public void setPosition(Vector3 p)
        {
            transform.position = p;
        }

        //custome
        //设置位置
        //@param x 类型 float  
        //@param y 类型 float  
        //@param z 类型 float
        public void setPosition(float x, float y, float z)
        {
            setPosition(new Vector3(x, y, z));
        }

        //custom
        //设置位置的 y 轴的值
        //@param y 
        public void setPositionY(float y)
        {
            Vector3 temp = getPosition();
            temp.y = y;
            setPosition(temp);
        }

        //custom
        //设置位置的 X 和 Z 轴的值
        //@param x
        //@param z
        public void setPositionXZ(float x, float z)
        {
            Vector3 temp = getPosition();
            temp.x = x;
            temp.z = z;
            setPosition(temp);
        }

        //keep 
        //获取位置
        // @return  类型为 Vector3
        public Vector3 getPosition()
        {
            return transform.position;
        }

        //custom
        //记录当前位置
        public void holdPos()
        {
            initPos = getPosition();
        }

        //custom
        //设置局部位置
        //@param p 类型 Vector3 
        public void setLocalPosition(Vector3 p)
        {
            transform.localPosition = p;
        }

        //custom
        //水平旋转
        //@param y float 类型
        public void yaw(float y)
        {
            transform.Rotate(Vector3.up, y, Space.World);
        }

        //custom
        //垂直旋转
        //@param p  float 类型
        public void pitch(float p)
        {
            transform.Rotate(Vector3.right, p, Space.World);
        }

        //custom
        //翻滚
        //@param r float 类型
        public void roll(float r)
        {
            transform.Rotate(Vector3.forward, r, Space.World);
        }

        //keep
        //设置旋转
        //@param q 类型 Quaternion 为四元数
        public void setRotation(Quaternion q)
        {
            transform.rotation = q;
        }

        //keep
        //获取旋转值
        //@return q 类型 Quaternion 为四元数
        public Quaternion getRotation()
        {
            return transform.rotation;
        }

        //custom
        //设置局部旋转值
        //@param q 类型 Quaternion 为四元数
        public void setLocalRotation(Quaternion q)
        {
            transform.localRotation = q;
        }

        //custom
        //按给定坐标轴旋转
        //@param center 类型 Vector3 旋转中心
        //@param axi 类型 Vector3 旋转轴
        //@param angle 类型 float 旋转角度
        public void rotateAround(Vector3 center, Vector3 axi, float angle)
        {
            transform.RotateAround(center, axi, angle);
        }

        //custom
        //设置缩放
        //@param x 类型 float
        //@param y 类型 float
        //@param z 类型 float
        public void setScale(float x, float y, float z)
        {
            setScale(new Vector3(x, y, z));
        }

        //keep
        //设置缩放
        //@param s 类型 Vector3
        public void setScale(Vector3 s)
        {
            transform.localScale = s;
        }

        //keep
        //获取缩放
        //@return s 类型 Vector3
        public Vector3 getScale()
        {
            return transform.localScale;
        }

        /// <summary>
        /// Applies the pick state to subgroups and placements, then records it in the display
        /// settings under this group's ID.
        /// </summary>
        public void setPickEnabled(bool enable)
        {
            SetPickEnabled(enable);

            SceneLoader.Instance.GetDisplaySetting().SetPickable(this.ID, enable);
        }

        //translate
        //平移
        //@param x 类型 float
        //@param y 类型 float
        //@param z 类型 float
        public void translate(float x, float y, float z)
        {
            translate(new Vector3(x, y, z));
        }

        //custom
        //平移
        // @param p 世界坐标 平移值
        public void translate(Vector3 p)
        {
            transform.Translate(p, Space.World);
        }

        //custom
        //局部坐标转世界坐标
        //@param p 
        //@return Vector3
        public Vector3 transformPoint(Vector3 p)
        {
            return transform.TransformPoint(p);
        }

        //custom
        //局部坐标转世界坐标
        //@param x 类型 float
        //@param y 类型 float
        //@param z 类型 float
        public Vector3 transformPoint(float x, float y, float z)
        {
            return transformPoint(new Vector3(x, y, z));
        }

        //custom
        //局部方向转世界方向
        //@param d 类型 Vector3
        //@return Vector3 类型
        public Vector3 transformDirection(Vector3 d)
        {
            return transform.TransformDirection(d);
        }

        //custome
        //局部方向转世界方向
        //@param x 类型 float
        //@param y 类型 float
        //@param z 类型 float
        public Vector3 transformDirection(float x, float y, float z)
        {
            return transformDirection(new Vector3(x, y, z));
        }

        //addGravity
        //添加重力效果
        //@param mass  类型 float
        public void addGravity(float mass)//加重力效果
        {
            if (!rigidbodyCache)
            {
                rigidbodyCache = gameObject.AddComponent<Rigidbody>();
            }
            rigidbodyCache.mass = mass;
        }

        //addForce
        //添加重力，推力效果
        //@param x  类型 float
        //@param y  类型 float
        //@param z  类型 float
        public void addForce(float x, float y, float z)
        {
            addForce(new Vector3(x, y, z));
        }

        //addForce
        //添加推力效果
        //@param f  类型 Vector3
        public void addForce(Vector3 f)
        {
            if (!rigidbodyCache)
            {
                var rigidbody = gameObject.AddComponent<Rigidbody>();
                rigidbodyCache = rigidbody;
            }
            rigidbodyCache.AddForce(f);
        }

        //removeGravity
        //去除重力效果
        public void removeGravity()
        {
            if (rigidbodyCache)
            {
                Destroy(rigidbodyCache);
                rigidbodyCache = null;
            }
        }

        //setMaterial
        //设置材质
        //@param mat  类型 Material
        public void setMaterial(Material mat)
        {
            for (int i = 0; i < groupList.Count; i++)
            {
                groupList[i].setMaterial(mat);
            }

            for (int i = 0; i < placementList.Count; i++)
            {
                placementList[i].setMaterial(mat);
            }
        }

        //show
        //显示组
        //@param b  类型 bool
        public void show(bool b)
        {
            Show(b);
            SceneLoader.Instance.GetDisplaySetting().SetHidden(this.ID, !b);
        }

        //setColor
        //设置颜色
        //@param clr  类型 Color
        public void setColor(Color clr)
        {
            for (int i = 0; i < groupList.Count; i++)
            {
                groupList[i].setColor(clr);
            }

            for (int i = 0; i < placementList.Count; i++)
            {
                placementList[i].setColor(clr);
            }
        }

        //setTransparent
        //设置透明
        //@param trans  类型 float（透明度0~1.0）
        public void setTransparent(float trans)
        {
            for (int i = 0; i < groupList.Count; i++)
            {
                groupList[i].setTransparent(trans);
            }

            for (int i = 0; i < placementList.Count; i++)
            {
                placementList[i].setTransparent(trans);
            }
        }

        //setColorFlash
        //设置闪烁
        //@param enable 类型 bool
        public void setColorFlash(bool enable)
        {
            for (int i = 0; i < groupList.Count; i++)
            {
                groupList[i].setColorFlash(enable);
            }

            for (int i = 0; i < placementList.Count; i++)
            {
                placementList[i].setColorFlash(enable);
            }
        }

        //setColorFlash
        //设置闪烁
        //@param enable   类型 bool
        //@param color    类型 Color
        public void setColorFlash(bool enable, Color color)
        {
            for (int i = 0; i < groupList.Count; i++)
            {
                groupList[i].setColorFlash(enable, color);
            }

            for (int i = 0; i < placementList.Count; i++)
            {
                placementList[i].setColorFlash(enable, color);
            }
        }

        //setColorFlash
        //设置闪烁
        // @param enable  类型 bool
        // @param color   类型 Color
        //@param time    类型 float
        public void setColorFlash(bool enable, Color color, float time)
        {
            for (int i = 0; i < groupList.Count; i++)
            {
                groupList[i].setColorFlash(enable, color, time);
            }

            for (int i = 0; i < placementList.Count; i++)
            {
                placementList[i].setColorFlash(enable, color, time);
            }
        }

        TrailRenderer trailCache;
        //addTail
        //添加飞行尾巴
        //@param startWidth  类型 float
        //@param endWidth    类型 float
        //@param clr         类型 Color
        //@param time        类型 float
        public TrailRenderer addTail(float startWidth, float endWidth, Color clr, float time)
        {
            if (trailCache == null)
            {
                trailCache = gameObject.AddComponent<TrailRenderer>();
            }

            trailCache.startWidth = startWidth;
            trailCache.endWidth = endWidth;
            trailCache.time = time;
            Material mat = new Material(Shader.Find("Unlit/Color"));
            mat.color = clr;
            trailCache.material = mat;
            return trailCache;
        }

        //addTail
        //添加飞行尾巴
        // @param param  类型 ScriptTable
        public TrailRenderer addTail(ScriptTable param)
        {
            if (trailCache == null)
            {
                trailCache = gameObject.AddComponent<TrailRenderer>();
            }
            float startWidth = 2f;
            float endWidth = 0.1f;
            Color clr = Color.red;
            Material mat = null;
            float time = 1f;
            var iter = param.GetIterator();
            while (iter.MoveNext())
            {
                var v = iter.Current;
                string key = v.Key.ToString();
                string val = v.Value.ToString();
                if (key == "startWidth")
                {
                    startWidth = float.Parse(val);
                }
                else if (key == "endWidth")
                {
                    endWidth = float.Parse(val);
                }
                else if (key == "color")
                {
                    clr = (Color)v.Value.ObjectValue;
                }
                else if (key == "material")
                {
                    mat = (Material)v.Value.ObjectValue;
                }
                else if (key == "time")
                {
                    time = float.Parse(val);
                }
            }

            trailCache.startWidth = startWidth;
            trailCache.endWidth = endWidth;
            trailCache.time = time;
            // A material from the table is used as given and the color setting is ignored; only
            // without one is an Unlit/Color material tinted with clr created.
            if (mat == null)
            {
                mat = new Material(Shader.Find("Unlit/Color"));
                mat.color = clr;
            }
            trailCache.material = mat;
            return trailCache;
        }

        //removeTail
        //移除飞行尾巴  
        public void removeTail()
        {
            if (trailCache == null)
            {
                return;
            }
            Destroy(trailCache);
            trailCache = null;
        }

        //clone
        //复制该对象
        public PlacementGroup clone()
        {
            string newId = ObjectManager.Instance.GenObjectID();
            PlacementGroup obj = Clone(newId) as PlacementGroup;
            obj.Build();
            ScriptManager.GetInstance().AddObjectBornInScript(obj);
            return obj;
        }

        //destroy
        //销毁当前对象
        public void destroy()
        {
            ObjectManager.Instance.DestroyObject(this);
            ScriptManager.GetInstance().RemoveObjectBornInScript(this);
        }

        /// <summary>
        /// Runs an ungroup command on this group and returns the objects the command leaves
        /// selected.
        /// </summary>
        public List<BaseObject> ungroup()
        {
            CmdUngroup ungroup = new CmdUngroup(this);
            ungroup.Execute();
            return ungroup.selObjs;
        }

        /// <summary>
        /// Runs a group command over childs and returns the group that the command produced.
        /// </summary>
        public static PlacementGroup Group(List<BaseObject> childs)
        {
            CmdGroup group = new CmdGroup(childs);
            group.Execute();
            return group.result;
        }

        /// <summary>
        /// Snapshot of a group and, through nested snapshots, of its whole subtree, used for
        /// restoring and for JSON round trips.
        /// </summary>
        public class PlacementGroupMemento : IMemento
        {
            string _id;
            string _parentId;

            string _name;

            Vector3 _pos;
            Quaternion _rot;
            Vector3 _scl;

            string _desc;

            /// <summary>
            /// Child snapshots keyed by child ID; a repeated ID makes Add throw, so each ID can
            /// appear only once.
            /// </summary>
            Dictionary<string, IMemento> _childDic = new Dictionary<string, IMemento>();

            public PlacementGroupMemento()
            {

            }

            /// <summary>
            /// Requires the group to have a parent and every child ID to resolve, since both are
            /// dereferenced here; scale is stored in combined form, like SaveJson.
            /// </summary>
            public PlacementGroupMemento(PlacementGroup pg)
            {
                this._id = pg.ID;
                this._parentId = pg.ParentObject.ID;

                this._name = pg.name;

                this._desc = pg.description;


                this._pos = pg.transform.localPosition;
                this._scl = pg.transform.localScale + pg.beforeCombineScale - Vector3.one;
                this._rot = pg.transform.localRotation;

                _childDic.Clear();

                for (int i = 0; i < pg.childIDs.Count; i++)
                {
                    var childId = pg.childIDs[i];
                    var child = pg.manager.FindObject<BaseObject>(childId);
                    _childDic.Add(childId, child.CreateMemento());
                }
            }

            public string GetID()
            {
                return this._id;
            }

            public string GetParentID()
            {
                return this._parentId;
            }

            public string MementoType()
            {
                return typeof(PlacementGroup).Name;
            }

            /// <summary>
            /// Unlike SaveJson, every field is written unconditionally, and children are written as
            /// mem0, mem1 and so on in dictionary enumeration order.
            /// </summary>
            public void SerializeToJson(JsonWriter jsonWriter)
            {
                jsonWriter.WritePropertyName("type");
                jsonWriter.Write(ObjectFactory.CLSID_PLACEMENTGROUP);

                jsonWriter.WritePropertyName("id");
                jsonWriter.Write(this._id);

                jsonWriter.WritePropertyName("pID");
                jsonWriter.Write(this._parentId);

                jsonWriter.WritePropertyName("name");
                jsonWriter.Write(this._name);

                jsonWriter.WritePropertyName("desc");
                jsonWriter.Write(this._desc);

                jsonWriter.WritePropertyName("pos");
                jsonWriter.Write(StringConverter.ToString(_pos));

                jsonWriter.WritePropertyName("rot");
                jsonWriter.Write(StringConverter.ToString(_rot));

                jsonWriter.WritePropertyName("scl");
                jsonWriter.Write(StringConverter.ToString(_scl));


                var iter = _childDic.GetEnumerator();
                int i = 0;
                while (iter.MoveNext())
                {
                    jsonWriter.WritePropertyName("mem" + i.ToString());
                    jsonWriter.WriteObjectStart();
                    iter.Current.Value.SerializeToJson(jsonWriter);
                    jsonWriter.WriteObjectEnd();
                    i++;
                }

            }

            /// <summary>
            /// Each mem entry is read into a snapshot of the type its "type" names, keyed by its ID.
            /// </summary>
            public void DeseriallizeFromJson(JsonData jsonData)
            {
                this._id = jsonData["id"].ToString();
                this._parentId = jsonData["pID"].ToString();

                this._name = jsonData["name"].ToString();

                // desc is read only when present and non-null; otherwise _desc keeps its previous
                // value.
                if (jsonData.ContainsKey("desc") && jsonData["desc"] != null)
                {
                    this._desc = jsonData["desc"].ToString();
                }

                this._pos = StringConverter.ParseVector3(jsonData["pos"].ToString());
                this._rot = StringConverter.ParseQuaternion(jsonData["rot"].ToString());
                this._scl = StringConverter.ParseVector3(jsonData["scl"].ToString());

                _childDic.Clear();

                int i = 0;
                while (true)
                {
                    if (!jsonData.ContainsKey("mem" + i.ToString()))
                    {
                        break;
                    }
                    JsonData memData = jsonData["mem" + i.ToString()];
                    IMemento childMem = GallaTo.ObjectFactory.CreateMemento(memData["type"].ToString());
                    childMem.DeseriallizeFromJson(memData);
                    _childDic.Add(childMem.GetID(), childMem);
                    i++;
                }
            }

            /// <summary>
            /// Restores into an existing group: the parent is looked up by ID only when the group
            /// has none, and the saved transform becomes pending rather than applied.
            /// </summary>
            public void Restore(PlacementGroup pg)
            {
                pg.name = _name;
                pg.description = _desc;

                if (pg.ParentObject == null)
                {
                    pg.ParentObject = ObjectManager.Instance.FindObject<BaseObject>(_parentId);
                }

                pg.m_pos = _pos;
                pg.m_rot = _rot;
                pg.m_scl = _scl;

                pg.childIDs.Clear();

                // Each child is recreated by the manager under this group with its saved ID and
                // type and then restored from its own snapshot, so nested groups rebuild their own
                // subtrees recursively.
                var iter = _childDic.GetEnumerator();
                while (iter.MoveNext())
                {
                    string childId = iter.Current.Key;
                    pg.childIDs.Add(childId);
                    IMemento childMem = iter.Current.Value;
                    var child = pg.manager.CreateObject(childId, pg, childMem.MementoType());
                    child.RestoreMemento(childMem);
                }

                // A Build must follow for the restored transform to take effect and the recreated
                // children to be built.
                pg.needBuildChild = true;
            }
        }
    }
}
