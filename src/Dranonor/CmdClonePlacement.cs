/*
 * Clones an existing placement as an undoable command. The constructors fix the source and clone
 * ids up front. The first Execute clones and builds the object and keeps a memento of it,
 * UnExecute destroys the clone, and later Execute calls rebuild it from that memento under the
 * same id. ToJson and FromJson carry the ids, the memento and the optional build parameters, so a
 * command read back from JSON takes the memento path in Execute.
 */
using UnityEngine;
using LitJson;

namespace Dranonor
{
    public class CmdClonePlacement : BaseCommand
    {
        private string sourceID;
        private string cloneID;
        /// <summary>
        /// Snapshot of the clone, taken right after its first build; whether it is set decides
        /// which branch Execute takes.
        /// </summary>
        private IMemento cloneMem;
        /// <summary>
        /// True only for the constructor that takes an explicit pose; Execute then calls BuildParam
        /// with name, bundleId, pos, rot and scl instead of a plain Build.
        /// </summary>
        private bool buildParam;
        private Vector3 pos = Vector3.zero;
        private Quaternion rot = Quaternion.identity;
        private Vector3 scl = Vector3.one;

        private string name;
        private string bundleId;
        private string parentId;

        private Vector3 offset = new Vector3(0.5f, 0, 0.5f);

        public static string CmdName = "ClonePlacement";

        /// <summary>
        /// The clone from the latest Execute, returned by GetResult; it stays null until Execute
        /// has run.
        /// </summary>
        private Placement resultObj;
        public Placement GetResult()
        {
            return this.resultObj;
        }

        public CmdClonePlacement()
        {
            
        }

        public CmdClonePlacement(Placement pm)
        {      
			this.sourceID = pm.ID;
            // The clone id is generated once here, so a redo recreates the object under the same
            // id.
            this.cloneID = ObjectManager.Instance.GenObjectID();

            this.buildParam = false;
            this.offset = new Vector3(pm.BodySize.x * 0.5f, 0, pm.BodySize.z * 0.5f);
        }

        public CmdClonePlacement(Placement pm, Vector3 _pos, Quaternion _rot, Vector3 _scl, BaseObject parentObj)
        {
            this.sourceID = pm.ID;
            this.cloneID = ObjectManager.Instance.GenObjectID();

            this.buildParam = true;
            this.pos = _pos;
            this.rot = _rot;
            this.scl = _scl;
            this.name = pm.name;
            this.bundleId = pm.BundleId;
            // parentObj must not be null, since its id is read here; the value is carried in JSON.
            this.parentId = parentObj.ID;
        }

        public override void Execute()
        {
            // A null memento means this is the first run. Otherwise this is a redo after UnExecute
            // destroyed the clone, or a command read from JSON.
            if(this.cloneMem == null)
            {
                Placement pm = ObjectManager.Instance.FindObject<Placement>(this.sourceID);
                // The clone is attached to the source's current parent, whatever parentId holds.
                Placement clonePm = pm.Clone(this.cloneID, pm.ParentObject) as Placement;
                if(this.buildParam) {
                    clonePm.BuildParam(this.name, this.bundleId, this.pos, this.rot, this.scl);
                }
                else {
                    clonePm.Build();
                }
                // Taken after the build so a redo restores the built state, the parent id
                // included.
                this.cloneMem = clonePm.CreateMemento();
                this.resultObj = clonePm;
            }
            else
            {
                // On redo the parent comes from the memento, so the clone returns under the parent
                // it had when it was first built.
                BaseObject parentObj = ObjectManager.Instance.FindObject(this.cloneMem.GetParentID());
                Placement clonePm = ObjectManager.Instance.CreateObject<Placement>(this.cloneID, parentObj);
                clonePm.RestoreMemento(this.cloneMem);
                clonePm.Build();
                this.resultObj = clonePm;
            }
        }


        public override void UnExecute()
        {
            // Only the clone is destroyed; cloneMem stays, so the next Execute takes the restore
            // branch.
            ObjectManager.Instance.DestroyObject(this.cloneID);
        }

        /// <summary>
        /// cloneMem exists only after Execute or FromJson has run. The memento is written nested
        /// under "mem".
        /// </summary>
        public override string ToJson()
        {
            JsonWriter writer = new JsonWriter();

            writer.WriteObjectStart();

            writer.WritePropertyName("cmd");
            writer.Write(CmdName);

            writer.WritePropertyName("sID");
            writer.Write(this.sourceID);

            writer.WritePropertyName("dID");
            writer.Write(this.cloneID);

            writer.WritePropertyName("pID");
            writer.Write(this.parentId);

            writer.WritePropertyName("bID");
            writer.Write(this.bundleId);

            writer.WritePropertyName("name");
            writer.Write(this.name);

            writer.WritePropertyName("mem");
            writer.WriteObjectStart();
            this.cloneMem.SerializeToJson(writer);
            writer.WriteObjectEnd();

            // The build flag is written as "1", and FromJson checks only that the key exists. Pose
            // values equal to their defaults are left out and come back as defaults.
            if(buildParam) {
                writer.WritePropertyName("build");
                writer.Write("1");
                if(pos != Vector3.zero)
                {
                    writer.WritePropertyName("pos");
                    writer.Write(StringConverter.ToString(pos));
                }

                if(rot != Quaternion.identity)
                {
                    writer.WritePropertyName("rot");
                    writer.Write(StringConverter.ToString(rot));
                }

                if(scl != Vector3.one)
                {
                    writer.WritePropertyName("scl");
                    writer.Write(StringConverter.ToString(scl));
                }
            }
            writer.WriteObjectEnd();

            return writer.ToString();
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);

            // sID and dID are read without a presence check, so both must be in the data.
            this.sourceID = jsonData["sID"].ToString();
            this.cloneID = jsonData["dID"].ToString();
            this.parentId = jsonData["pID"] == null ? null : jsonData["pID"].ToString();
            this.bundleId = jsonData["bID"] == null ? null : jsonData["bID"].ToString();
            this.name = jsonData["name"] == null ? null : jsonData["name"].ToString();
            // The memento is always read as a placement memento, which matches what Execute
            // captures from a Placement.
            this.cloneMem = new Placement.PlacementMemento();
            this.cloneMem.DeseriallizeFromJson(jsonData["mem"]);

            // Reset first so that any pose key left out of the JSON means its default, matching
            // how ToJson drops default values.
            buildParam = false;
            pos = Vector3.zero;
            rot = Quaternion.identity;
            scl = Vector3.one;
            if(jsonData.ContainsKey("build")) {
                buildParam = true;
                if(jsonData.ContainsKey("pos"))
                {
                    pos = StringConverter.ParseVector3(jsonData["pos"].ToString());
                }

                if(jsonData.ContainsKey("rot"))
                {
                    rot = StringConverter.ParseQuaternion(jsonData["rot"].ToString());
                }

                if(jsonData.ContainsKey("scl"))
                {
                    scl = StringConverter.ParseVector3(jsonData["scl"].ToString());
                }
            }
        }

    }

}
