/*
 * Defines an editable arrow line whose shape is a list of point objects, with JSON save/load and
 * undo snapshots. Loading and undo never create points directly: LoadJson queues raw point JSON in
 * loadPointsDataList, and RestoreMemento queues point mementos in loadPointsMemList. While
 * mIsLoaded is false, the next Build turns both queues into ArrowDataLinePoint objects, rebuilds
 * verticesList from them and empties the queues. InitEdit then keeps one red connector Line per
 * pair of neighbouring vertices and gives numbered user IDs to auto-named points. The line expects
 * a FloorPlan parent, which lists it in arrowDataLineList from parenting until Clear.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// 可编程箭头线
    /// </summary>
    public class ArrowDataLine : ArrowLine
    {
        /// <summary>
        /// Raw JSON of each saved point; LoadJson fills it and Build consumes and empties it.
        /// </summary>
        protected List<LitJson.JsonData> loadPointsDataList = new List<LitJson.JsonData>();
        /// <summary>
        /// Point mementos handed over by ArrowDataLineMemento.Restore. Build consumes them and then
        /// sets the field to null, which is why Build checks it for null before use.
        /// </summary>
        protected List<IMemento> loadPointsMemList = new List<IMemento>();
        /// <summary>
        /// Last suffix number given to an auto-named point by Build. It starts at -1 so the first
        /// generated suffix is 0, and it keeps counting across later Builds of the same line.
        /// </summary>
        protected int maxPointIndex = -1;

        public ArrowDataLine()
        {
        }

        public override string Cls
        {
            get
            {
                return "ArrowDataLine";
            }
        }

        public override int ClsID
        {
            get
            {
                // Class id that SaveJson writes under "clsId".
                return 32;
            }
        }

        public override string TagString
        {
            get
            {
                return "ArrowDataLine";
            }
        }

        /// <summary>
        /// 创建备忘录(实现撤销回退)
        /// </summary>
        /// <returns></returns>
        public override IMemento CreateMemento()
        {
            // See ArrowDataLineMemento for what the snapshot captures from the line's current
            // state.
            ArrowDataLineMemento memento = new ArrowDataLineMemento(this);
            return memento;
        }
        /// <summary>
        /// 恢复箭头备忘录
        /// </summary>
        /// <param name="mem"></param>
        public override void RestoreMemento(IMemento mem)
        {
            ArrowDataLineMemento memento = mem as ArrowDataLineMemento;
            // Clearing the flag makes the next Build re-create the points from the point snapshots
            // that Restore queues.
            mIsLoaded = false;
            memento.Restore(this);
        }
        /// <summary>
        /// 增加点
        /// </summary>
        /// <param name="pos"></param>
        public override void AddPoint(Vector3 pos)
        {
            // Creates the point under this line with a fresh id and places it at the world
            // position. Its vertex is stored as an offset from the line's position: for a line at
            // (10,0,0) and pos (12,0,3), the stored vertex is (2,0,3).
            ArrowDataLinePoint point =
                ObjectManager.Instance.CreateObject<ArrowDataLinePoint>
                    (ObjectManager.Instance.GenObjectID(), this);

            point.SetPosition(pos);
            pointsList.Add(point);
            point.Build();
            verticesList.Add(pos - transform.position);
        }
        public override void InsertPoint(Vector3 pos, int idx)
        {
            // Same as AddPoint but at index idx in both pointsList and verticesList, keeping the
            // two lists aligned; idx must lie within 0..Count.
            ArrowDataLinePoint point =
                ObjectManager.Instance.CreateObject<ArrowDataLinePoint>
                    (ObjectManager.Instance.GenObjectID(), this);

            point.SetPosition(pos);
            pointsList.Insert(idx, point);
            point.Build();
            verticesList.Insert(idx, pos - transform.position);
        }      
        /// <summary>
        /// 克隆箭头线
        /// </summary>
        /// <param name="cloneId"></param>
        /// <param name="parentObj"></param>
        /// <returns></returns>
        public override BaseObject Clone(string cloneId, BaseObject parentObj)
        {
            // The clone gets new point copies with fresh ids from the manager, plus the same
            // decoration. Its mIsLoaded is false, so its first Build rebuilds verticesList from
            // the copied points rather than from queued JSON.
            ArrowDataLine line = ObjectManager.Instance.CreateObject<ArrowDataLine>(cloneId, parentObj);
            line.name = "(clone)" + TagString;

            // The clone starts at this line's local position, held until it is built.
            line.mLoadedPos = transform.localPosition;
            line.mIsLoaded = false;
            // Emptied so that the clone's Build adds only the copied points.
            line.loadPointsMemList.Clear();
            for (int i = 0; i < pointsList.Count; i++)
            {
                ArrowDataLinePoint point = pointsList[i].Clone(manager.GenObjectID(), line) as ArrowDataLinePoint;
                line.pointsList.Add(point);
            }
            line.SetDecorateParam(GetDecorateParam());
            return line;
        }
        /// <summary>
        /// 通知父物体已改变
        /// </summary>
        protected override void NotifyParentChanged()
        {
            // The cast result is used without a check, so the parent must be a FloorPlan. The line
            // is registered in its list and placed under arrowDataLineRoot at zero local offset.
            FloorPlan floovPlan = ParentObject as FloorPlan;
            floovPlan.arrowDataLineList.Add(this);
            transform.parent = floovPlan.arrowDataLineRoot;
            transform.localPosition = Vector3.zero;
        }
        /// <summary>
        /// While mIsLoaded is false, points are created first from queued JSON and then from queued
        /// mementos, in that order in pointsList. Every point is then built and verticesList is
        /// refilled from their local positions, so the vertices match the points after a load or
        /// undo. Both queues are emptied afterwards, so a later Build with the flag still false
        /// only re-reads the vertices and adds no duplicate points. base.Build runs in every case.
        /// </summary>
        public override void Build()
        {
            //根据加载的json文件生成箭头线物体
            if (!mIsLoaded)
            {
                //住加载用的json文件数据点
                if (loadPointsDataList.Count > 0)
                {
                    for (int i = 0; i < loadPointsDataList.Count; i++)
                    {
                        LitJson.JsonData item = loadPointsDataList[i];
                        // Each point keeps the id saved under its "id" key.
                        ArrowDataLinePoint point = ObjectManager.Instance.CreateObject<ArrowDataLinePoint>(item["id"].ToString(), this);
                        point.LoadJson(item);
                        pointsList.Add(point);
                    }
                    // Generated point names are based on the line's user ID, or on its internal ID
                    // when no user ID is set.
                    string pointUserBaseId;
                    if (string.IsNullOrEmpty(UserID))
                    {
                        pointUserBaseId = ID;
                    }
                    else
                    {
                        pointUserBaseId = UserID;
                    }
                    for (int i = 0; i < pointsList.Count; i++)
                    {
                        ArrowDataLinePoint point = pointsList[i] as ArrowDataLinePoint;
                        // Only points whose JSON had no "uid" get a generated name. Example: base
                        // "L" and three such points give "L_0", "L_1" and "L_2".
                        if (point.AutoGenUid == true)
                        {
                            maxPointIndex++;
                            point.UserID = pointUserBaseId + "_" + maxPointIndex;
                            // The UserID setter clears AutoGenUid for a non-empty value. Setting
                            // it back keeps the point marked as auto-named, which keeps the
                            // generated name out of the saved "uid".
                            point.AutoGenUid = true;
                        }
                    }
                }
                //从备忘录中恢复箭头线数据点
                if (loadPointsMemList != null && loadPointsMemList.Count > 0)
                {
                    for (int i = 0; i < loadPointsMemList.Count; i++)
                    {
                        IMemento item = loadPointsMemList[i];
                        // Memento points are re-created under their saved ids.
                        ArrowDataLinePoint point = ObjectManager.Instance.CreateObject<ArrowDataLinePoint>(item.GetID(), this);
                        point.RestoreMemento(item);
                        pointsList.Add(point);
                    }
                }

                verticesList.Clear();
                for (int i = 0; i < pointsList.Count; i++)
                {
                    pointsList[i].Build();
                    verticesList.Add(pointsList[i].transform.localPosition);
                }

                // Setting null instead of calling Clear leaves the memento's own pointMems list
                // intact, because this field refers to that same list.
                loadPointsMemList = null;
                loadPointsDataList.Clear();
            }
            base.Build();
        }
        //初始化编辑线
        protected override void InitEdit()
        {
            // Brings the edit overlay in line with verticesList in three steps. It renames
            // auto-named points, resizes connectLinesList to one segment per neighbouring vertex
            // pair, then places the points and draws the segments. pointsList must hold at least
            // as many entries as verticesList, since both are indexed up to the vertex count.
            int pointCount = pointsList.Count;
            int verticesCount = verticesList.Count;
            string pointUserBaseId;
            if (string.IsNullOrEmpty(UserID))
            {
                pointUserBaseId = ID;
            }
            else
            {
                pointUserBaseId = UserID;
            }
            // localIndex restarts at 0 on each call, so auto names follow the current order:
            // points [auto, "X", auto] under base "L" become "L_0", "X", "L_1". AutoUserID is used
            // so that the renamed points stay flagged as auto-named.
            int localIndex = 0;
            for (int i = 0; i < pointsList.Count; i++)
            {
                ArrowDataLinePoint point = pointsList[i] as ArrowDataLinePoint;
                if (point.AutoGenUid == true)
                {
                    point.AutoUserID = pointUserBaseId + "_" + localIndex;
                    localIndex++;
                }
            }
            int lineListCount = connectLinesList.Count;
            // n vertices need n-1 segments. 4 vertices give 3 lines, and 0 vertices gives 0,
            // which removes every line.
            int vertCount = Mathf.Max(verticesCount - 1, 0);
            if (lineListCount < vertCount)
            {
                int addCount = vertCount - lineListCount;
                for (int i = 0; i < addCount; i++)
                {
                    // New connector segments are children of this line and start at its position;
                    // their Path is set further down.
                    Line tPathObject = ObjectManager.Instance.CreateObject<Line>(ObjectManager.Instance.GenObjectID(), this);
                    tPathObject.transform.parent = transform;
                    connectLinesList.Add(tPathObject);
                    tPathObject.transform.position = transform.position; 
                }
            }
            else if (lineListCount > vertCount)
            {
                int remCount = lineListCount - vertCount;
                for (int i = 0; i < remCount; i++)
                {
                    // Surplus segments are taken from the front and destroyed. The loop below
                    // re-assigns the Path of every remaining segment.
                    Line tPathObject = connectLinesList[0];
                    connectLinesList.Remove(tPathObject);
                    ObjectManager.Instance.DestroyObject(tPathObject);
                }
            }

            for (int i = 0; i < verticesCount; i++)
            {
                // Vertices are offsets, so the line's position is added back to get world
                // positions.
                pointsList[i].SetPosition(verticesList[i] + transform.position);
                pointsList[i].Show(IsEditing);
                if (i != verticesCount - 1)
                {
                    // Segment i joins vertex i to vertex i+1, both raised 0.1 on y and turned into
                    // world positions; the last vertex has no outgoing segment.
                    connectLinesList[i].Path = new Vector3[2]
                    {
                                verticesList[i]+new Vector3(0,0.1f,0)+transform.position,
                                verticesList[i+1]+new Vector3(0,0.1f,0)+transform.position
                    };
                    connectLinesList[i].SetColor(Color.red);
                    connectLinesList[i].Build();
                    // Segments are visible only while editing, matching the points shown above.
                    connectLinesList[i].gameObject.SetActive(isEditing);
                }
            }
        }
        /// <summary>
        /// 销毁可编程箭头线
        /// </summary>
        public override void Clear()
        {
            // Removes the registered bundle callbacks, clears and destroys every point, detaches
            // the line and drops it from the FloorPlan's arrowDataLineList. Like
            // NotifyParentChanged, it needs a FloorPlan parent.
            if (regBundleCallback && arrowTexBundleObj != null)
            {
                arrowTexBundleObj.RemoveCallback(this.ArrowTextureBundleCallback);
            }
            if (pointsList.Count > 0)
            {
                for (int i = 0; i < pointsList.Count; i++)
                {
                    pointsList[i].Clear();
                }
            }
            if (regBundleCallback && textureBundleObj != null)
            {
                textureBundleObj.RemoveCallback(this.TextureBundleCallback);
            }
            // Reset so that a repeated Clear does not try to remove the callbacks again.
            regBundleCallback = false;
            FloorPlan floorPlan = ParentObject as FloorPlan;
            for (int i = 0; i < pointsList.Count; i++)
            {
                ObjectManager.Instance.DestroyObject(pointsList[i]);
            }
            this.transform.parent = null;
            floorPlan.arrowDataLineList.Remove(this);
        }
        /// <summary>
        /// 保存箭头线Json文件
        /// </summary>
        /// <param name="jsonWriter"></param>
        public override void SaveJson(LitJson.JsonWriter jsonWriter)
        {
            // Writes the line's fields into the object the caller has opened. Optional values are
            // written only when they differ from their defaults or sentinels (-1 for the arrow
            // size, null for bundle ids). Bundle ids are stored as SceneLoader used-indices, which
            // LoadJson maps back to ids.
            jsonWriter.WritePropertyName("name");
            jsonWriter.Write(name);
            jsonWriter.WritePropertyName("clsId");
            jsonWriter.Write(ClsID);
            if (!string.IsNullOrEmpty(UserID))
            {
                jsonWriter.WritePropertyName("uid");
                jsonWriter.Write(UserID);
            }
            if (propertyDict.Count != 0)
            {
                jsonWriter.WritePropertyName("prop");
                jsonWriter.WriteObjectStart();
                foreach (KeyValuePair<string, string> item in propertyDict)
                {
                    jsonWriter.WritePropertyName(item.Key);
                    jsonWriter.Write(item.Value);
                }
                jsonWriter.WriteObjectEnd();
            }
            jsonWriter.WritePropertyName("pos");
            // Local position, read back by LoadJson into mLoadedPos.
            jsonWriter.Write(StringConverter.ToString(transform.localPosition));
            if (this.ArrowWidth != -1f)
            {
                jsonWriter.WritePropertyName("aw");
                jsonWriter.Write((double)ArrowWidth);
            }
            if (this.ArrowHeight != -1f)
            {
                jsonWriter.WritePropertyName("ah");
                jsonWriter.Write((double)ArrowHeight);
            }
            if (this.ArrowTexBundleID != null)
            {
                jsonWriter.WritePropertyName("ab");
                jsonWriter.Write(SceneLoader.Instance.GetUsedIndexByBundleId(
                    this.ArrowTexBundleID).ToString());
            }
            jsonWriter.WritePropertyName("points");
            jsonWriter.WriteArrayStart();
            // Each point writes its own keys inside its own object; Build reads these entries back
            // through ArrowDataLinePoint.LoadJson.
            for (int i = 0; i < pointsList.Count; i++)
            {
                jsonWriter.WriteObjectStart();
                pointsList[i].SaveJson(jsonWriter);
                jsonWriter.WriteObjectEnd();
            }
            jsonWriter.WriteArrayEnd();
            if (textureBundleID != null)
            {
                jsonWriter.WritePropertyName("texBIdx");
                jsonWriter.Write(SceneLoader.Instance.GetUsedIndexByBundleId(textureBundleID).ToString());
            }
            if (texTiling != DefaultTexTiling)
            {
                jsonWriter.WritePropertyName("texTl");
                jsonWriter.Write(StringConverter.ToString(texTiling));
            }
            if (texOffset != DefaultTexOffset)
            {
                jsonWriter.WritePropertyName("texOs");
                jsonWriter.Write(StringConverter.ToString(texOffset));
            }
            if (width != DefaultTexWidth)
            {
                jsonWriter.WritePropertyName("wd");
                jsonWriter.Write(width.ToString(CultureInfo.InvariantCulture));
            }
            if (enableAnim)
            {
                jsonWriter.WritePropertyName("eAnim");
                jsonWriter.Write(enableAnim.ToString());
            }
            if (Color != DefaultColor)
            {
                jsonWriter.WritePropertyName("col");
                jsonWriter.Write(StringConverter.ToString(Color));
            }
        }
        /// <summary>
        /// 加载箭头线Json文件
        /// </summary>
        /// <param name="jsonData"></param>
        public override void LoadJson(LitJson.JsonData jsonData)
        {
            // Runs base.LoadJson first, then reads this class's keys. Points are not created here:
            // their JSON is queued and mIsLoaded is cleared, so the next Build creates them.
            // verticesList is emptied now so that Build can rebuild it from those points.
            base.LoadJson(jsonData);
            mIsLoaded = false;
            verticesList.Clear();
            if (jsonData.ContainsKey("texBIdx"))
            {
                // The stored index is resolved back to bundle id, version and extension. If the
                // bundle cannot be found or created, only a warning is logged and the id is
                // assigned anyway.
                int bundleIndex = int.Parse(jsonData["texBIdx"].ToString());
                string bundleId = SceneLoader.Instance.GetBundleIdByUsedIndex(bundleIndex);
                string bundleVersion = SceneLoader.Instance.GetBundleVersionByUsedIndex(bundleIndex);
                string bundleExt = SceneLoader.Instance.GetBundleExtByUsedIndex(bundleIndex);
                if (BundleLibrary.Instance.FindOrCreateBundleObj(bundleId, BundleType.Texture, bundleVersion, bundleExt) == null)
                {
                    Debug.LogWarning("can not find bundle " + bundleId + ",version " + bundleVersion);
                }
                TextureBundleID = bundleId;
            }
            if (jsonData.ContainsKey("pos"))
            {
                // Held in mLoadedPos rather than applied to the transform here.
                mLoadedPos = StringConverter.ParseVector3(jsonData["pos"].ToString());
            }
            if (jsonData.ContainsKey("points"))
            {
                LitJson.JsonData points = jsonData["points"];
                for (int i = 0; i < points.Count; i++)
                {
                    // Appended, not replaced: point JSON queued by an earlier LoadJson and not yet
                    // built stays in the list.
                    loadPointsDataList.Add(points[i]);
                }
            }
            if (jsonData.ContainsKey("texTl"))
            {
                texTiling = StringConverter.ParseVector2(jsonData["texTl"].ToString());
            }
            if (jsonData.ContainsKey("texOs"))
            {
                texOffset = StringConverter.ParseVector2(jsonData["texOs"].ToString());
            }
            if (jsonData.ContainsKey("wd"))
            {
                // Written and read in the invariant culture, so "wd" reads back on any machine.
                width = float.Parse(jsonData["wd"].ToString(), CultureInfo.InvariantCulture);
            }
            if (jsonData.ContainsKey("col"))
            {
                Color = StringConverter.ParseColor(jsonData["col"].ToString());
            }
            if (jsonData.ContainsKey("eAnim"))
            {
                // bool.Parse accepts the "True" text that SaveJson writes.
                enableAnim = bool.Parse(jsonData["eAnim"].ToString());
            }
        }
        /// <summary>
        /// Undo snapshot of a line. It copies the line's ids, texture and arrow settings, local
        /// position and user ID, and takes one memento per point at construction. Restore writes
        /// these back onto a line and hands the point mementos to its loadPointsMemList, so the
        /// points come back only on the line's next Build.
        /// </summary>
        public class ArrowDataLineMemento : IMemento
        {
            private string id;
            private string parentId;
            private string uId;

            //纹理铺放
            private Vector2 texTiling;
            private Vector2 texOffset;

            //箭头线的粗细 
            private float width;
            //纹理的ID
            private string texBundleId;
            private Color color;

            private float arrowWidth;
            private float arrowHeight;
            private string arrowTexBundleId;
            private Vector3 localPos;

            private List<IMemento> pointMems = new List<IMemento>();
            #region IMemento

            public ArrowDataLineMemento()
            {
            }
            public ArrowDataLineMemento(ArrowDataLine line)
            {
                id = line.ID;
                // ParentObject must be set when the snapshot is taken. Only its id is kept, and
                // Restore looks the parent up again by that id.
                parentId = line.ParentObject.ID;
                for (int i = 0; i < line.Points.Count; i++)
                {
                    pointMems.Add(line.Points[i].CreateMemento());
                }

                texTiling = line.texTiling;
                texOffset = line.texOffset;

                width = line.width;
                texBundleId = line.TextureBundleID;
                color = line.Color;

                arrowWidth = line.ArrowWidth;
                arrowHeight = line.ArrowHeight;
                arrowTexBundleId = line.ArrowTexBundleID;
                localPos = line.transform.localPosition;
                uId = line.UserID;
            }
            public string GetID()
            {
                return id;
            }

            public string GetParentID()
            {
                return parentId;
            }

            public string MementoType()
            {
                return "ArrowDataLine";
            }

            public void SerializeToJson(LitJson.JsonWriter jsonWriter)
            {

            }

            public void DeseriallizeFromJson(LitJson.JsonData jsonData)
            {

            }
            #endregion 
            public void Restore(ArrowDataLine line)
            {
                //设置纹理铺放方式
                line.Width = width;
                line.TextureOffset = texOffset;
                line.TextureTiling = texTiling;

                // The list itself is passed, not copied; Build later sets the line's field to
                // null, which leaves this list untouched.
                line.loadPointsMemList = pointMems;

                BaseObject parent = ObjectManager.Instance.FindObject<BaseObject>(parentId);
                // The parent object is found by id through ObjectManager at restore time.
                line.ParentObject = parent;

                line.TextureBundleID = texBundleId;

                line.Color = color;

                // The local position goes into mLoadedPos, as in LoadJson, not straight to the
                // transform.
                line.mLoadedPos = localPos;

                line.ArrowHeight = arrowHeight;
                line.ArrowWidth = arrowWidth;
                line.ArrowTexBundleID = arrowTexBundleId;

                line.UserID = uId;
            }
        }

    }
}
