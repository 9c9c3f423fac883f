/*
 * Clones every object in the current selection as one undoable command. The constructor sorts the
 * selection: buildings and placement groups get their own clone commands, and every other object
 * gets a pair of source ID and new clone ID. Execute clones the plain objects under their source's
 * parent and then runs the group and building commands. It gathers every new object into a list
 * that callers read through GetResultList. UnExecute destroys the plain clones by ID and undoes
 * the nested commands, and the JSON form stores the ID lists and each nested command.
 */
using UnityEngine;
using System.Collections.Generic;
using Dranonor;

namespace GallaTo
{
    /// <summary>
    /// Clone当前所选的objects
    /// </summary>
    class CmdCloneSelection : BaseCommand
    {
        public static string CmdName = "CloneSelection";

        /// <summary>
        /// These are parallel lists: entry i of cloneIdList is the ID given to the clone of entry i
        /// of sourceIdList. The clone IDs are made once at construction, so a redo recreates the
        /// clones under the same IDs.
        /// </summary>
        List<string> sourceIdList = new List<string>();
        List<string> cloneIdList = new List<string>();

        /// <summary>
        /// Buildings and placement groups are cloned by their own commands rather than through
        /// BaseObject.Clone.
        /// </summary>
        List<CmdCloneGroup> groupCloneCmds = new List<CmdCloneGroup>();
        List<CmdCloneBuilding> buildCloneCmds = new List<CmdCloneBuilding>();

        /// <summary>
        /// Refilled on each Execute and emptied by UnExecute, so it only holds clones after an
        /// Execute.
        /// </summary>
        List<BaseObject> resultList = new List<BaseObject>();

        /// <summary>
        /// Reads Selector's list at construction, so the command clones the selection as it is now,
        /// and a later change of selection does not affect it. Each selected item must carry a
        /// BaseObject component.
        /// </summary>
        public CmdCloneSelection()
        {
            for (int i = 0; i < Selector.Instance.SelectedList.Count; i++)
            {
                BaseObject baseObj = Selector.Instance.SelectedList[i].GetComponent<BaseObject>();

                if (baseObj.CompareTag("Building"))
                {
                    buildCloneCmds.Add(new CmdCloneBuilding(baseObj as Building));
                }
                else if (baseObj.CompareTag("PlacementGroup"))
                {
                    groupCloneCmds.Add(new CmdCloneGroup(baseObj as PlacementGroup));
                }
                else
                {
                    sourceIdList.Add(baseObj.ID);
                    cloneIdList.Add(ObjectManager.Instance.GenObjectID());
                }
            }

        }

        public List<BaseObject> GetResultList()
        {
            return resultList;
        }

        /// <summary>
        /// Results are ordered as plain clones first, then groups, then buildings, not in selection
        /// order. For example, selecting a building and then a plain object gives the plain clone
        /// first and the building clone second.
        /// </summary>
        public override void Execute()
        {
            resultList.Clear();

            for (int i = 0; i < sourceIdList.Count; i++)
            {
                var srcId = sourceIdList[i];
                var tarId = cloneIdList[i];

                BaseObject srcObj = ObjectManager.Instance.FindObject<BaseObject>(srcId);
                BaseObject destObj = srcObj.Clone(tarId);

                // The parent is found again by ID rather than taken from the source object, and
                // the clone is attached to it before Build.
                BaseObject parentObj = ObjectManager.Instance.FindObject<BaseObject>(srcObj.ParentObject.ID);
                destObj.ParentObject = parentObj;
                destObj.Build();

                resultList.Add(destObj);
            }

            for (int i = 0; i < groupCloneCmds.Count;i++ )
            {
                groupCloneCmds[i].Execute();
                resultList.Add(groupCloneCmds[i].GetResult());
            }
            for (int i = 0; i < buildCloneCmds.Count; i++)
            {
                buildCloneCmds[i].Execute();
                resultList.Add(buildCloneCmds[i].GetResult());
            }
        }

        /// <summary>
        /// Plain clones are removed by their stored IDs, and the nested commands undo their own
        /// clones.
        /// </summary>
        public override void UnExecute()
        {
            resultList.Clear();

            for (int i = 0; i < cloneIdList.Count; i++)
            {
                var tarId = cloneIdList[i];

                ObjectManager.Instance.DestroyObject(tarId);
            }
            for (int i = 0; i < groupCloneCmds.Count; i++)
            {
                groupCloneCmds[i].UnExecute();
            }
            for (int i = 0; i < buildCloneCmds.Count; i++)
            {
                buildCloneCmds[i].UnExecute();
            }
        }

        public override string ToJson()
        {
            LitJson.JsonWriter w = new LitJson.JsonWriter();
            w.WriteObjectStart();
            w.WritePropertyName("cmd");
            w.Write(CmdName);

            w.WritePropertyName("sourceIdList");
            w.WriteArrayStart();
            for (int i = 0; i < sourceIdList.Count; i++)
                w.Write(sourceIdList[i]);
            w.WriteArrayEnd();

            w.WritePropertyName("cloneIdList");
            w.WriteArrayStart();
            for (int i = 0; i < cloneIdList.Count; i++)
                w.Write(cloneIdList[i]);
            w.WriteArrayEnd();

            // Nested commands go into the arrays as JSON strings, not as nested objects.
            w.WritePropertyName("groupCloneCmds");
            w.WriteArrayStart();
            for (int i = 0; i < groupCloneCmds.Count; i++)
                w.Write(groupCloneCmds[i].ToJson());
            w.WriteArrayEnd();

            w.WritePropertyName("buildCloneCmds");
            w.WriteArrayStart();
            for (int i = 0; i < buildCloneCmds.Count; i++)
                w.Write(buildCloneCmds[i].ToJson());
            w.WriteArrayEnd();

            w.WriteObjectEnd();
            return w.ToString();
        }

        public override void FromJson(LitJson.JsonData jsonData)
        {
            sourceIdList.Clear();
            cloneIdList.Clear();
            groupCloneCmds.Clear();
            buildCloneCmds.Clear();

            var sourceIdListData = jsonData["sourceIdList"];

            for (int i = 0; i < sourceIdListData.Count; i++)
            {
                var d = sourceIdListData[i];
                sourceIdList.Add(d.ToString());
            }

            var cloneIdListData = jsonData["cloneIdList"];
            for (int i = 0; i < cloneIdListData.Count; ++i)
            {
                var d = cloneIdListData[i];
                cloneIdList.Add(d.ToString());
            }

            var groupData = jsonData["groupCloneCmds"];
            for (int i = 0; i < groupData.Count; i++)
            {
                // An entry may be a JSON string, as ToJson writes it, or an object that is already
                // parsed. Strings are parsed first, and then the nested command reads the result.
                var c = groupData[i].IsString ? LitJson.JsonMapper.ToObject((string)groupData[i]) : groupData[i];
                CmdCloneGroup cmd = new CmdCloneGroup();
                cmd.FromJson(c);
                groupCloneCmds.Add(cmd);
            }

            var buildingData = jsonData["buildCloneCmds"];
            for (int i = 0; i < buildingData.Count; i++)
            {
                var c = buildingData[i].IsString ? LitJson.JsonMapper.ToObject((string)buildingData[i]) : buildingData[i];
                CmdCloneBuilding cmd = new CmdCloneBuilding();
                cmd.FromJson(c);
                buildCloneCmds.Add(cmd);
            }
        }
    }
}
