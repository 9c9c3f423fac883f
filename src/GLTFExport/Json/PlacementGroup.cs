/*
 * Exports a placement group as a nested tree. LoadJson creates each child listed under "clds"
 * through ObjectManager, passing this group as the parent, then lets the child read its own
 * fields. AddChild sorts children into nested groups and placements, Build passes world positions
 * down the chain of nested groups, and SaveJson writes each list as an object keyed by child ID,
 * recursing into nested groups. Rotation and scale are read and written but play no part in Build.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using Dranonor;

namespace GLTFExport.Json
{
    /// <summary>
    /// A group of placements and nested groups. Its children come from "clds" and are written as
    /// objects keyed by ID.
    /// </summary>
    public class PlacementGroup : BaseObject
    {
        public Quaternion Rotation = Quaternion.identity;
        public Vector3 Scale = Vector3.one;

        /// <summary>
        /// Kept beside the base children list so SaveJson can write groups and placements under
        /// separate keys; a child that is neither lands only in the base list and is not written by
        /// this class.
        /// </summary>
        private List<Placement> placements = new List<Placement>();
        private List<PlacementGroup> groups = new List<PlacementGroup>();

        public PlacementGroup() : base()
        {
        }

        public override void AddChild(BaseObject child)
        {
            base.AddChild(child);
            // A Facade derives from Placement, so a facade child goes to placements.
            if (child is PlacementGroup)
            {
                groups.Add(child as PlacementGroup);
            }
            else if (child is Placement)
            {
                placements.Add(child as Placement);
            }
        }

        /// <summary>
        /// "pos" is read by the base; "rot" and "scl" are optional. Each "clds" entry is created by
        /// its "clsId" and parented to this group.
        /// </summary>
        public override void LoadJson(JsonData jsonData)
        {
            base.LoadJson(jsonData);
            if (jsonData.Inst_Object.ContainsKey("rot"))
            {
                Rotation = StringConverter.ParseQuaternion(jsonData["rot"].ToString());
            }
            if (jsonData.Inst_Object.ContainsKey("scl"))
            {
                Scale = StringConverter.ParseVector3(jsonData["scl"].ToString());
            }
            if (jsonData.Inst_Object.ContainsKey("clds"))
            {
                foreach (KeyValuePair<string, JsonData> kv in jsonData["clds"].Inst_Object)
                {
                    // A missing or non-integer "clsId" throws. The entry's key becomes the child's
                    // ID, and the child is created with this group before it loads its own fields.
                    int clsId = int.Parse(kv.Value["clsId"].ToString());
                    BaseObject child = ObjectManager.Instance.CreateObject(kv.Key, this, clsId);
                    child.LoadJson(kv.Value);
                }
            }
        }

        public override void Build()
        {
            // Only nested groups are built here; placements are not, so their WorldPosition is
            // left to whatever else builds them. Example: this group at world (10,0,0) and a
            // nested group with Position (1,0,0) give the nested group (11,0,0).
            base.Build();
            for (int i = 0; i < groups.Count; i++)
            {
                groups[i].Build();
            }
        }

        public override void SaveJson(JsonWriter jsonWriter)
        {
            base.SaveJson(jsonWriter);
            // Position is written as loaded, relative to the parent, not WorldPosition.
            jsonWriter.WritePropertyName("position");
            StringConverter.ToJsonArray(jsonWriter, Position);
            if (!Rotation.Equals(Quaternion.identity))
            {
                jsonWriter.WritePropertyName("rotation");
                StringConverter.ToJsonArray(jsonWriter, Rotation);
            }
            if (Scale != Vector3.one)
            {
                jsonWriter.WritePropertyName("scale");
                StringConverter.ToJsonArray(jsonWriter, Scale);
            }
            // Empty lists are left out rather than written as empty objects; entries follow the
            // order in which children were added.
            if (placements.Count > 0)
            {
                jsonWriter.WritePropertyName("placements");
                jsonWriter.WriteObjectStart();
                for (int i = 0; i < placements.Count; i++)
                {
                    jsonWriter.WritePropertyName(placements[i].ID);
                    jsonWriter.WriteObjectStart();
                    placements[i].SaveJson(jsonWriter);
                    jsonWriter.WriteObjectEnd();
                }
                jsonWriter.WriteObjectEnd();
            }
            // Nested groups go through this same method, so the output nests as deeply as the
            // groups do.
            if (groups.Count > 0)
            {
                jsonWriter.WritePropertyName("groups");
                jsonWriter.WriteObjectStart();
                for (int i = 0; i < groups.Count; i++)
                {
                    jsonWriter.WritePropertyName(groups[i].ID);
                    jsonWriter.WriteObjectStart();
                    groups[i].SaveJson(jsonWriter);
                    jsonWriter.WriteObjectEnd();
                }
                jsonWriter.WriteObjectEnd();
            }
        }
    }
}
