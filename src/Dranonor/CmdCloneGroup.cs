/*
 * Clones a placement group by id in the first Execute and keeps a memento of the result. It then
 * answers every later Execute from that memento, so redo restores the same clone rather than
 * making a new one. UnExecute destroys the clone by id. ToJson writes the source and clone ids
 * plus the optional local transform. FromJson reads them back and drops any memento, so the next
 * Execute clones from the source again.
 */
using LitJson;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Clones a placement group, children included, under the source's parent. Given a local
    /// position, rotation and scale (relative to that parent) the clone is placed there. The first
    /// Execute builds the clone and keeps a memento of it; a redo rebuilds it from the memento
    /// under the same id. Undo destroys the clone.
    /// </summary>
    public class CmdCloneGroup : BaseCommand
    {
        public static string CmdName = "CloneGroup";

        private string sourceID;
        private string cloneID;
        private bool hasTransform = false;
        private Vector3 pos = Vector3.zero;
        private Quaternion rot = Quaternion.identity;
        private Vector3 scl = Vector3.one;
        private IMemento cloneMem;

        private PlacementGroup resultObj;

        public CmdCloneGroup()
        {
        }

        public CmdCloneGroup(PlacementGroup pg)
        {
            sourceID = pg.ID;
            // The clone id is reserved at construction, so ToJson can record it even before
            // Execute has run.
            cloneID = ObjectManager.Instance.GenObjectID();
        }

        public CmdCloneGroup(PlacementGroup pg, Vector3 _pos, Quaternion _rot, Vector3 _scl) : this(pg)
        {
            hasTransform = true;
            pos = _pos;
            rot = _rot;
            scl = _scl;
        }

        public PlacementGroup GetResult()
        {
            return resultObj;
        }

        public override void Execute()
        {
            // A null memento means a first run, either after construction or after FromJson, so a
            // fresh clone is made.
            if (cloneMem == null)
            {
                PlacementGroup pg = ObjectManager.Instance.FindObject<PlacementGroup>(sourceID);
                PlacementGroup clone = pg.Clone(cloneID, pg.ParentObject) as PlacementGroup;
                // Takes back the id the clone actually carries, so undo, redo and ToJson all refer
                // to it.
                cloneID = clone.ID;
                clone.Build();
                // The transform is applied after Build and before the memento is taken, so the
                // memento is taken of the placed clone.
                if (hasTransform)
                {
                    clone.transform.localPosition = pos;
                    clone.transform.localRotation = rot;
                    clone.transform.localScale = scl;
                }
                cloneMem = clone.CreateMemento();
                resultObj = clone;
            }
            else
            {
                // On redo the parent is found again by the id the memento kept, not through a
                // stored reference.
                BaseObject parentObj = ObjectManager.Instance.FindObject(cloneMem.GetParentID());
                PlacementGroup clone = ObjectManager.Instance.CreateObject<PlacementGroup>(cloneID, parentObj);
                clone.RestoreMemento(cloneMem);
                clone.Build();
                resultObj = clone;
            }
        }

        public override void UnExecute()
        {
            // Removes the clone by id and clears the result, so GetResult returns null after an
            // undo.
            ObjectManager.Instance.DestroyObject(cloneID);
            resultObj = null;
        }

        public override string ToJson()
        {
            JsonWriter writer = new JsonWriter();
            writer.WriteObjectStart();
            writer.WritePropertyName("cmd");
            writer.Write(CmdName);
            writer.WritePropertyName("sID");
            writer.Write(sourceID);
            writer.WritePropertyName("dID");
            writer.Write(cloneID);
            // The transform keys are written only when a transform was given. FromJson takes the
            // presence of "pos" as the sign that one was.
            if (hasTransform)
            {
                writer.WritePropertyName("pos");
                writer.Write(StringConverter.ToString(pos));
                writer.WritePropertyName("rot");
                writer.Write(StringConverter.ToString(rot));
                writer.WritePropertyName("scl");
                writer.Write(StringConverter.ToString(scl));
            }
            writer.WriteObjectEnd();
            return writer.ToString();
        }

        /// <summary>
        /// Accepts the object ToJson wrote or that object as a JSON string, as CloneSelection
        /// stores it.
        /// </summary>
        public override void FromJson(JsonData jsonData)
        {
            if (jsonData.IsString)
            {
                // The string form is parsed once more into the object ToJson wrote.
                jsonData = JsonMapper.ToObject(jsonData.ToString());
            }
            base.FromJson(jsonData);
            sourceID = jsonData["sID"].ToString();
            cloneID = jsonData["dID"].ToString();
            // The memento is dropped so the next Execute builds the clone from the source.
            cloneMem = null;
            hasTransform = jsonData.ContainsKey("pos");
            if (hasTransform)
            {
                // When "pos" is present, "rot" and "scl" are read as well, with no check that they
                // exist.
                pos = StringConverter.ParseVector3(jsonData["pos"].ToString());
                rot = StringConverter.ParseQuaternion(jsonData["rot"].ToString());
                scl = StringConverter.ParseVector3(jsonData["scl"].ToString());
            }
        }
    }
}
