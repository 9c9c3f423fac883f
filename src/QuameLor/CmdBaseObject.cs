/*
 * Undoable editing commands for scene objects: destroying a group, cloning a group, moving a
 * group, rotating placements and setting a group's X/Z position. Each command stores object IDs
 * rather than object references and looks them up again through ObjectManager whenever it runs.
 * Because of that, undo and redo still work after objects have been destroyed and recreated under
 * the same ID. Execute applies the change and UnExecute reverses it. Commands that override
 * ToJson/FromJson write their CmdName under "cmd" and read their fields back from the same layout.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using Dranonor;

namespace QuameLor
{
    /// <summary>
    /// Destroys a group of objects and rebuilds them on undo. The three lists run in parallel, so
    /// index i in each one describes the same object.
    /// </summary>
    class CmdDestroyObjectList : BaseCommand
    {
        List<string> idList = new List<string>();
        List<string> parentIdList = new List<string>();
        /// <summary>
        /// Mementos are taken in the constructor, so undo restores each object's state as of the
        /// command's creation, not as of Execute.
        /// </summary>
        List<IMemento> memList = new List<IMemento>();
        public CmdDestroyObjectList() { }

        /// <summary>
        /// Reads bo.ParentObject.ID, so every object in the list needs a parent.
        /// </summary>
        public CmdDestroyObjectList(List<BaseObject> boList)
        {
            for (int i = 0; i < boList.Count; ++i)
            {
                var bo = boList[i];
                var mem = bo.CreateMemento();
                idList.Add(bo.ID);
                parentIdList.Add(bo.ParentObject.ID);
                memList.Add(mem);
            }
        }

        /// <summary>
        /// Written as the "cmd" value in ToJson.
        /// </summary>
        public static string CmdName = "DestroyObjectList";

        /// <summary>
        /// Objects are destroyed one at a time by ID, in list order. Any ID that ObjectManager no
        /// longer knows is simply passed on to DestroyObject.
        /// </summary>
        public override void Execute()
        {
            for (int i = 0; i < idList.Count; ++i)
            {
                var id = idList[i];
                ObjectManager.Instance.DestroyObject(id);
            }
        }

        /// <summary>
        /// Recreates each object with its old ID and the type recorded in its memento. It restores
        /// the memento before Build so that the build works from the restored properties.
        /// </summary>
        public override void UnExecute()
        {
            for (int i = 0; i < idList.Count; ++i)
            {
                var id = idList[i];
                var pid = parentIdList[i];
                var mem = memList[i];
                var type = mem.MementoType();

                // The parent is looked up at this moment, so a parent that appears later in the
                // same list has not yet been recreated when an earlier child is handled.
                var parent = ObjectManager.Instance.FindObject(pid);
                var bo = ObjectManager.Instance.CreateObject(id, parent, type);
                bo.RestoreMemento(mem);
                bo.Build();
                // Only objects with a non-empty UserID are registered again with
                // UserObjectManager.
                if (!string.IsNullOrEmpty(bo.UserID))
                {
                    UserObjectManager.Instance.AddObject(bo);
                }
            }
        }

        /// <summary>
        /// Produces, for example,
        /// {"cmd":"DestroyObjectList","idx0":{"id":…,"pID":…,"mem":{…}},"idx1":{…}}, with one "idx"
        /// entry per list index.
        /// </summary>
        public override string ToJson()
        {
            var write = new JsonWriter();
            write.WriteObjectStart();
            write.WritePropertyName("cmd");
            write.Write(CmdName);
            for (int i = 0; i < idList.Count; ++i)
            {
                write.WritePropertyName("idx" + i.ToString());
                write.WriteObjectStart();
                write.WritePropertyName("id");
                write.Write(idList[i]);
                write.WritePropertyName("pID");
                write.Write(parentIdList[i]);
                write.WritePropertyName("mem");
                write.WriteObjectStart();
                memList[i].SerializeToJson(write);
                write.WriteObjectEnd();
                write.WriteObjectEnd();
            }
            write.WriteObjectEnd();
            return write.ToString();
        }

        /// <summary>
        /// Keys are read as idx0, idx1 and so on until the first one that is missing. If idx2 is
        /// absent, idx3 and later entries are never read.
        /// </summary>
        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            // The lists are replaced rather than appended to, so loading twice does not duplicate
            // entries.
            idList = new List<string>();
            parentIdList = new List<string>();
            memList = new List<IMemento>();
            int i = 0;
            var key = "idx" + i.ToString();
            while (jsonData.ContainsKey(key))
            {
                var jsTypeInfo = jsonData[key];
                idList.Add(jsTypeInfo["id"].ToString());
                parentIdList.Add(jsTypeInfo["pID"].ToString());
                // The memento's "type" (its class id) picks the memento class before its data is
                // read.
                var mem = GallaTo.ObjectFactory.CreateMemento(jsTypeInfo["mem"]["type"].ToString());
                mem.DeseriallizeFromJson(jsTypeInfo["mem"]);
                memList.Add(mem);
                ++i;
                key = "idx" + i.ToString();
            }
        }
    }

    //克隆多个构件
    class CmdCloneObjectList : BaseCommand
    {
        //克隆体ID和原构件memento
        Dictionary<string, IMemento> cloneMems = new Dictionary<string, IMemento>();
        /// <summary>
        /// Parent for the clones, chosen at construction. It is the World when the deciding object
        /// is a Building, otherwise the current FloorPlan, or the current Building when no floor
        /// plan is current.
        /// </summary>
        string parentID;
        /// <summary>
        /// Chooses which branch Execute takes: clone live originals, or rebuild from the stored
        /// mementos.
        /// </summary>
        bool firstExecute = true;

        /// <summary>
        /// Objects made by the latest Execute. The list is cleared at the start of every Execute.
        /// </summary>
        public List<BaseObject> result = new List<BaseObject>();

        public CmdCloneObjectList()
        {
            firstExecute = true;
        }

        /// <summary>
        /// Objects without a BaseObject component are skipped. Each kept object gets a fresh ID
        /// from GenObjectID, and that ID becomes its clone's ID. parentType ends up as the type
        /// name of the last kept object; with none kept it stays empty, which leads to the
        /// floor-plan/building branch.
        /// </summary>
        public CmdCloneObjectList(List<UnityEngine.GameObject> objs)
        {
            string parentType = string.Empty;
            for (int i = 0; i < objs.Count; ++i)
            {
                var bo = objs[i].GetComponent<BaseObject>();
                if (bo == null)
                {
                    continue;
                }

                //原来会在这里克隆出来新物体，现在只保存Memento，在执行的时候根据memento生成新构件
                cloneMems.Add(ObjectManager.Instance.GenObjectID(), bo.CreateMemento());
                parentType = bo.GetType().Name;
            }
            if (parentType == typeof(Building).Name)
            {
                parentID = World.current.ID;
            }
            else
            {
                if (FloorPlan.current == null)
                {
                    parentID = Building.current.ID;
                }
                else
                {
                    parentID = FloorPlan.current.ID;
                }
            }
            firstExecute = true;
        }

        /// <summary>
        /// Unlike the GameObject overload, this one does no null check, so every entry must be a
        /// BaseObject. typeName ends up as the type of the last entry.
        /// </summary>
        public CmdCloneObjectList(List<BaseObject> boList)
        {
            string typeName = string.Empty;
            for (int i = 0; i < boList.Count; ++i)
            {
                var bo = boList[i];
                //原来会在这里克隆出来新物体，现在只保存Memento，在执行的时候根据memento生成新构件
                cloneMems.Add(ObjectManager.Instance.GenObjectID(), bo.CreateMemento());
                typeName = bo.GetType().Name;
            }
            if (typeName == typeof(Building).Name)
            {
                parentID = World.current.ID;
            }
            else
            {
                if (FloorPlan.current == null)
                {
                    parentID = Building.current.ID;
                }
                else
                {
                    parentID = FloorPlan.current.ID;
                }
            }
            firstExecute = true;
        }

        //根据mem创建多个构件
        public CmdCloneObjectList(List<IMemento> memList)
        {
            foreach (var mem in memList)
            {
                cloneMems.Add(ObjectManager.Instance.GenObjectID(), mem);
            }
            if (memList[0].MementoType() == typeof(Building).Name)
            {
                parentID = World.current.ID;
            }
            else
            {
                if (FloorPlan.current == null)
                {
                    parentID = Building.current.ID;
                }
                else
                {
                    parentID = FloorPlan.current.ID;
                }
            }
            firstExecute = true;
        }

        /// <summary>
        /// The serialized command name, the class name after "Cmd", by which the command is made
        /// again from its JSON.
        /// </summary>
        public static string CmdName = "CloneObjectList";

        /// <summary>
        /// Returns the same list instance as result, so a later Execute clears what the caller
        /// holds.
        /// </summary>
        public List<BaseObject> GetResultList()
        {
            return result;
        }

        public override void Execute()
        {
            result.Clear();

            // This branch clones the live originals, found through the memento's GetID, under
            // parentID. An entry is skipped without notice when either its original or the parent
            // is not found.
            if (firstExecute)
            {
                //克隆记录中的物体
                foreach (var cloneInfo in cloneMems)
                {
                    var id = cloneInfo.Key;
                    var mem = cloneInfo.Value;
                    var objId = mem.GetID();

                    var obj = ObjectManager.Instance.FindObject(objId);
                    var parent = ObjectManager.Instance.FindObject(parentID);
                    if (obj != null && parent != null)
                    {
                        var cloneObj = obj.Clone(id, parent);
                        cloneObj.Build();
                        result.Add(cloneObj);
                        // Compares against the literal "Building", the same value
                        // typeof(Building).Name gives elsewhere.
                        if (mem.MementoType() == "Building")
                        {
                            cloneObj.Show(true); //克隆到escape楼层的时候 需要显示出来
                        }
                    }
                }
            }
            else
            {
                // This branch rebuilds each clone from its memento under the clone ID. It uses the
                // parent recorded in the memento, not the parentID field.
                foreach (var cloneInfo in cloneMems)
                {
                    var id = cloneInfo.Key;
                    var mem = cloneInfo.Value;
                    var pid = mem.GetParentID();
                    var parent = ObjectManager.Instance.FindObject(pid);

                    //克隆生成出来的实体
                    var cloneObj = ObjectManager.Instance.CreateObject(id, parent, mem.MementoType());
                    // When CreateObject returns null the entry is dropped and is left out of
                    // result.
                    if (cloneObj == null)
                    {
                        continue;
                    }

                    //根据记录中数据设置属性
                    cloneObj.RestoreMemento(cloneInfo.Value);
                    cloneObj.Build();
                    result.Add(cloneObj);
                }
            }
        }

        /// <summary>
        /// Destroys by clone IDs (the dictionary keys) and leaves the originals untouched. IDs
        /// whose clone was skipped in Execute are still passed to DestroyObject.
        /// </summary>
        public override void UnExecute()
        {
            foreach (var cloneInfo in cloneMems)
            {
                var objId = cloneInfo.Key;
                ObjectManager.Instance.DestroyObject(objId);
            }
        }

        /// <summary>
        /// Writes "pID" once, then one "idx" entry per clone in dictionary enumeration order. Each
        /// entry holds the clone ID under "id" and the source memento under "mem".
        /// </summary>
        public override string ToJson()
        {
            var write = new JsonWriter();
            write.WriteObjectStart();
            write.WritePropertyName("cmd");
            write.Write(CmdName);

            //parentID
            write.WritePropertyName("pID");
            write.Write(parentID);

            int i = 0;
            //构件ID
            foreach (var cloneInfo in cloneMems)
            {
                write.WritePropertyName("idx" + i.ToString());
                write.WriteObjectStart();
                write.WritePropertyName("id");
                write.Write(cloneInfo.Key);
                write.WritePropertyName("mem");
                write.WriteObjectStart();

                cloneInfo.Value.SerializeToJson(write);
                write.WriteObjectEnd();
                write.WriteObjectEnd();
                ++i;
            }
            write.WriteObjectEnd();
            return write.ToString();
        }

        /// <summary>
        /// Unlike the destroy command, this clears and refills the existing dictionary.
        /// </summary>
        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            // "pID" must be present, or this lookup fails.
            parentID = jsonData["pID"].ToString();
            cloneMems.Clear();
            int i = 0;
            string key = "idx" + i.ToString();
            while (jsonData.ContainsKey(key))
            {
                var jsTypeInfo = jsonData[key];
                var mem = GallaTo.ObjectFactory.CreateMemento(jsTypeInfo["mem"]["type"].ToString());
                mem.DeseriallizeFromJson(jsTypeInfo["mem"]);
                // Dictionary.Add throws ArgumentException if two entries carry the same "id".
                cloneMems.Add(jsTypeInfo["id"].ToString(), mem);
                ++i;
                key = "idx" + i.ToString();
            }
        }
    }

    /// <summary>
    /// Moves a group by one world-space offset. Execute adds the offset and UnExecute subtracts it,
    /// so each undo exactly cancels one execute.
    /// </summary>
    class CmdMoveObjects : BaseCommand
    {
        Vector3 offset;
        List<string> nameList = new List<string>();

        public CmdMoveObjects()
        {

        }

        public CmdMoveObjects(List<BaseObject> objs, Vector3 p_offset)
        {
            for (int i = 0; i < objs.Count; ++i)
            {
                var parent = objs[i];
                nameList.Add(parent.ID);
            }
            offset = p_offset;
        }

        /// <summary>
        /// Every GameObject must carry a BaseObject, because GetComponent's result is used without
        /// a check. The clone command, by contrast, skips objects that lack one.
        /// </summary>
        public CmdMoveObjects(List<GameObject> objs, Vector3 p_offset)
        {
            for (int i = 0; i < objs.Count; ++i)
            {
                var parent = objs[i];
                var name = parent.GetComponent<BaseObject>().ID;
                nameList.Add(name);
            }
            offset = p_offset;
        }

        public static string CmdName = "MoveObjects";

        public override void Execute()
        {
            for (int i = 0; i < nameList.Count; ++i)
            {
                var name = nameList[i];
                var bo = ObjectManager.Instance.FindObject<BaseObject>(name);
                // Unity's bool conversion also treats destroyed objects as missing, so they are
                // skipped along with IDs that are not found.
                if (!bo)
                {
                    continue;
                }
                bo.transform.position += offset;
            }
        }

        public override void UnExecute()
        {
            for (int i = 0; i < nameList.Count; ++i)
            {
                var name = nameList[i];
                var bo = ObjectManager.Instance.FindObject<BaseObject>(name);
                if (!bo)
                {
                    continue;
                }
                bo.transform.position -= offset;
            }
        }

        public override string ToJson()
        {
            var write = new JsonWriter();
            write.WriteObjectStart();

            write.WritePropertyName("cmd");
            write.Write(CmdName);

            write.WritePropertyName("offset");
            // The vector is stored as a string and read back with StringConverter.ParseVector3 in
            // FromJson.
            write.Write(StringConverter.ToString(offset));

            write.WritePropertyName("list");
            write.WriteArrayStart();
            for (int i = 0; i < nameList.Count; ++i)
            {
                write.Write(nameList[i]);
            }
            write.WriteArrayEnd();
            write.WriteObjectEnd();

            return write.ToString();

        }
        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            offset = StringConverter.ParseVector3(jsonData["offset"].ToString());
            nameList.Clear();
            var jdList = jsonData["list"];
            for (int i = 0; i < jdList.Count; ++i)
            {
                nameList.Add(jdList[i].ToString());
            }
        }

    }

    /// <summary>
    /// Rotates placements around the up axis by deltaAngle degrees, either orbiting the group's
    /// center or spinning each placement in place.
    /// </summary>
    class CmdRotatePlacements : BaseCommand
    {
        float deltaAngle;
        /// <summary>
        /// True orbits every placement around the shared center, which also turns its orientation.
        /// False turns each placement around its own up axis.
        /// </summary>
        bool commonSelfAxis;
        Vector3 center = Vector3.zero;
        List<string> nameList = new List<string>();

        public CmdRotatePlacements() { }

        public CmdRotatePlacements(List<BaseObject> objs, float d, bool csa)
        {
            for (int i = 0; i < objs.Count; ++i)
            {
                var parent = objs[i];
                nameList.Add(parent.ID);
                center += parent.transform.position;
            }
            // The center is the average position. For example, (0,0,0) and (4,0,2) give (2,0,1).
            center /= objs.Count;
            deltaAngle = d;
            commonSelfAxis = csa;
        }

        public static string CmdName = "RotatePlacements";
        public override void Execute()
        {
            if (commonSelfAxis)
            {
                foreach (var pid in nameList)
                {
                    var pm = ObjectManager.Instance.FindObject<Placement>(pid);
                    if (!pm)
                    {
                        continue;
                    }
                    // Moving the placement to its offset from the center, rotating about the
                    // origin and then adding the center back equals a RotateAround at the center.
                    // With center (2,0,1), a placement at (4,0,1) and a 90° angle: the offset is
                    // (2,0,0), which rotates to (0,0,-2), giving (2,0,-1).
                    Vector3 offset = pm.transform.position - center;
                    pm.transform.position = offset;
                    pm.transform.RotateAround(Vector3.zero, Vector3.up, deltaAngle);
                    pm.transform.position += center;
                }
            }
            else
            {
                foreach (var pid in nameList)
                {
                    var pm = ObjectManager.Instance.FindObject<Placement>(pid);
                    if (!pm)
                    {
                        continue;
                    }

                    // Transform.Rotate with an axis and an angle works in Space.Self by default,
                    // so this turns around the placement's local up axis.
                    pm.transform.Rotate(Vector3.up, deltaAngle);
                }
            }
        }

        /// <summary>
        /// Orbiting keeps the group's average position fixed, so the stored center still holds for
        /// the reverse rotation.
        /// </summary>
        public override void UnExecute()
        {
            if (commonSelfAxis)
            {
                foreach (var pid in nameList)
                {
                    var pm = ObjectManager.Instance.FindObject<Placement>(pid);
                    if (!pm)
                    {
                        continue;
                    }
                    Vector3 offset = pm.transform.position - center;
                    pm.transform.position = offset;
                    pm.transform.RotateAround(Vector3.zero, Vector3.up, -deltaAngle);
                    pm.transform.position += center;
                }
            }
            else
            {
                foreach (var pid in nameList)
                {
                    var pm = ObjectManager.Instance.FindObject<Placement>(pid);
                    if (!pm)
                    {
                        continue;
                    }
                    pm.transform.Rotate(Vector3.up, -deltaAngle);
                }
            }
        }

        public override string ToJson()
        {
            var write = new JsonWriter();
            write.WriteObjectStart();

            write.WritePropertyName("cmd");
            write.Write(CmdName);
            {
                write.WritePropertyName("center");
                write.Write(StringConverter.ToString(center));

                write.WritePropertyName("angle");
                write.Write(deltaAngle.ToString());
                // "local" is written only when commonSelfAxis is true. FromJson checks only
                // whether the key exists, not its value.
                if (commonSelfAxis)
                {
                    write.WritePropertyName("local");
                    write.Write("1");
                }
            }
            write.WritePropertyName("list");
            write.WriteArrayStart();
            for (int i = 0; i < nameList.Count; ++i)
            {
                write.Write(nameList[i]);
            }
            write.WriteArrayEnd();
            write.WriteObjectEnd();

            return write.ToString();
        }
        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            center = StringConverter.ParseVector3(jsonData["center"].ToString());
            deltaAngle = float.Parse(jsonData["angle"].ToString());
            commonSelfAxis = false;
            if (jsonData.ContainsKey("local"))
            {
                commonSelfAxis = true;
            }
            nameList.Clear();
            var jdList = jsonData["list"];
            for (int i = 0; i < jdList.Count; ++i)
            {
                nameList.Add(jdList[i].ToString());
            }
        }
    }

    /// <summary>
    /// Moves a group so its average position takes the given X and Z. Y and the objects' layout
    /// relative to each other are kept.
    /// </summary>
    class CmdSetObjectsPositionXZ : BaseCommand
    {
        List<string> nameList = new List<string>();
        Vector3 oldCenter = Vector3.zero;
        Vector3 newCenter;

        public CmdSetObjectsPositionXZ(List<BaseObject> pmList, float x, float z)
        {
            foreach (var pm in pmList)
            {
                nameList.Add(pm.ID);
                oldCenter += pm.transform.position;
            }
            // For example, objects at (0,1,0) and (2,1,2) with x=10 and z=10 give oldCenter
            // (1,1,1) and newCenter (10,1,10). The first object, at offset (-1,0,-1), lands at
            // (9,1,9).
            oldCenter /= pmList.Count;
            newCenter = new Vector3(x, oldCenter.y, z);
        }

        public override void Execute()
        {
            foreach (var pid in nameList)
            {
                var pm = ObjectManager.Instance.FindObject<BaseObject>(pid);
                if (!pm)
                {
                    continue;
                }
                Vector3 offset = pm.transform.position - oldCenter;
                pm.transform.position = newCenter + offset;
            }
        }

        /// <summary>
        /// Mirrors Execute: each object's offset is measured from newCenter and reapplied around
        /// oldCenter.
        /// </summary>
        public override void UnExecute()
        {
            foreach (var pid in nameList)
            {
                var pm = ObjectManager.Instance.FindObject<BaseObject>(pid);
                if (!pm)
                {
                    continue;
                }
                Vector3 offset = pm.transform.position - newCenter;
                pm.transform.position = oldCenter + offset;
            }

        }
    }
}
