/*
 * Three object commands that change the hierarchy or orientation of the objects FindObjects
 * returns. CmdAttach moves them to an offset from a target object and parents them to it,
 * CmdDetach lifts them one level up the hierarchy, and CmdRotate turns them by Euler angles. Each
 * reads its settings in FromJson after ObjectCommand.FromJson has read the shared fields, and acts
 * only in Execute. UnExecute is empty in all three, so nothing they do is reverted.
 */
using UnityEngine;
using LitJson;
using System.Collections.Generic;

namespace Dranonor
{
    public class CmdAttach : ObjectCommand
    {
        /// <summary>
        /// Target ID, used only when targetMode is 0; it is looked up through UserObjectManager.
        /// </summary>
        string target;

        /// <summary>
        /// Offset from the target, expressed in the target's rotated frame. It is read from
        /// "offset" or from "pos", and "pos" wins when both are present.
        /// </summary>
        Vector3 offset;

        /// <summary>
        /// Euler angles in degrees, applied after parenting as the rotation relative to the target.
        /// </summary>
        Vector3 rot;

        public CmdAttach()
        {

        }

        /// <summary>
        /// Selects how Execute finds the target: 0 uses target, 1 an ID through ObjectManager, 2 a
        /// UID through UserObjectManager, 3 a buffer lookup.
        /// </summary>
        protected int targetMode = 0;
        protected string targetParam = string.Empty;
        /// <summary>
        /// Buffer name and data key passed to GetFromBuffer when targetMode is 3.
        /// </summary>
        protected  KeyValuePair<string, string> targetFromBuffer = new KeyValuePair<string, string>(string.Empty, string.Empty);

        public override void Execute()
        {
            BaseObject boTarget = null;
            if (targetMode == 0 && !string.IsNullOrEmpty(target))
            {
                boTarget = UserObjectManager.Instance.FindObject(target);
            }
            else if (targetMode == 1 && targetParam != string.Empty)
            {
                boTarget = ObjectManager.Instance.FindObject<BaseObject>(targetParam);
            }
            else if (targetMode == 2 && targetParam != string.Empty)
            {
                boTarget = UserObjectManager.Instance.FindObject(targetParam);
            }
            else if (targetMode == 3 && !string.IsNullOrEmpty(targetFromBuffer.Key))
            {
                boTarget = GetFromBuffer(targetFromBuffer) as BaseObject;
            }
            // When the chosen mode's key is empty or no object matches it, nothing is attached.
            if (boTarget == null) return;
            List<BaseObject> boList = FindObjects();
            if (boList == null) return;
            for (int i = 0; i < boList.Count; i++)
            {
                var bo = boList[i];
                // Position is set before parenting, and assigning transform.parent keeps the world
                // position, so the object stays at this point. Example: a target at (10,0,0)
                // turned 90 degrees about y with offset (1,0,0) gives (10,0,-1).
                bo.transform.position = boTarget.transform.position + boTarget.transform.rotation * offset;
                bo.transform.parent = boTarget.transform;
                Quaternion quatRot = Quaternion.Euler(rot);
                // Set after parenting, so Euler(rot) is relative to the target; a zero rot aligns
                // the object with the target.
                bo.transform.localRotation = quatRot;
            }
        }

        public override void UnExecute()
        {
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);

            if (jsonData.ContainsKey("target"))
            {
                this.target = jsonData["target"].ToString();
            }
            // Mode priority is targetId, then targetUid, then targetFromBuffer. When none of these
            // keys is present, mode 0 uses the "target" key.
            this.targetMode = 0;
            if (jsonData.ContainsKey("targetId"))
            {
                this.targetParam = jsonData["targetId"].ToString();
                this.targetMode = 1;
            }
            else if (jsonData.ContainsKey("targetUid"))
            {
                this.targetParam = jsonData["targetUid"].ToString();
                this.targetMode = 2;
            }
            else if (jsonData.ContainsKey("targetFromBuffer"))
            {
                string bufferKey = string.Empty;
                string dataKey = string.Empty;
                // Only the last entry of the object survives the loop. An empty object leaves both
                // keys empty, which Execute treats as having no target.
                foreach (KeyValuePair<string, JsonData> kv in jsonData["targetFromBuffer"].Inst_Object)
                {
                    bufferKey = kv.Key.ToString();
                    dataKey = kv.Value.ToString();
                }

                this.targetFromBuffer = new KeyValuePair<string, string>(bufferKey, dataKey);
                this.targetMode = 3;
            }
            if (jsonData.ContainsKey("offset"))
            {
                var offsetArray = jsonData["offset"];
                this.offset = JsonConverter.ParseVector3(offsetArray);

            }
            // Read after "offset", so it overrides that value when both are given.
            if (jsonData.ContainsKey("pos"))
            {
                var offsetArray = jsonData["pos"];
                this.offset = JsonConverter.ParseVector3(offsetArray);

            }
            if (jsonData.ContainsKey("rot"))
            {
                var offsetArray = jsonData["rot"];
                this.rot = JsonConverter.ParseVector3(offsetArray);

            }
        }
    }

    /// <summary>
    /// Re-parents each found object to its grandparent, or to the scene root when the parent has no
    /// parent; the parent setter keeps the world position.
    /// </summary>
    public class CmdDetach : ObjectCommand
    {
        string target;

        public CmdDetach()
        {

        }

        public override void Execute()
        {
            List<BaseObject> boList = FindObjects();
            if (boList == null) return;
            for (int i = 0; i < boList.Count; i++)
            {
                var bo = boList[i];
                bo.transform.parent = bo.transform.parent.parent;
            }
        }

        public override void UnExecute()
        {
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
        }
    }

    /// <summary>
    /// Rotates the found objects by rot degrees in self or world space each time Execute runs.
    /// </summary>
    public class CmdRotate : ObjectCommand
    {
        Vector3 rot = Vector3.zero;
        /// <summary>
        /// Only the exact string "world" selects world space; any other value rotates in local
        /// space.
        /// </summary>
        string space = "self";


        public CmdRotate()
        {

        }

        public override void Execute()
        {
            List<BaseObject> boList = FindObjects();
            if (boList == null) return;
            Space spaceEnum = Space.Self;
            if (space == "world") spaceEnum = Space.World;
            for (int i = 0; i < boList.Count; i++)
            {
                var bo = boList[i];
                // The rotation adds up across runs: two runs with (0,45,0) turn the object 90
                // degrees.
                bo.transform.Rotate(rot.x, rot.y, rot.z,spaceEnum);
            }
        }

        public override void UnExecute()
        {
        }

        public override string ToJson()
        {
            // Produces no serialized form.
            return string.Empty;
        }
        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            if (jsonData.ContainsKey("rot"))
            {

                rot = JsonConverter.ParseVector3(jsonData["rot"]);
            }
            if(jsonData.ContainsKey("space"))
            {
                space = jsonData["space"].ToString();
            }
        }

    }
}
