/*
 * Clones the current selection as one undoable command: plain objects are copied by ID, and
 * placement groups are handed to their own CmdCloneGroup. The constructor takes a snapshot of the
 * selection and reserves every clone ID up front. Execute and UnExecute then replay against those
 * stored IDs, so redo recreates objects under the same IDs. ToJson and FromJson round-trip exactly
 * that stored state, and GetResultList exposes the objects made by the latest Execute.
 */
using LitJson;
using System.Collections.Generic;
using Dranonor;
namespace QuameLor
{
    class CmdCloneSelection : BaseCommand
    {
        public static string CmdName = "CloneSelection";

        /// <summary>
        /// Paired by index with cloneIdList: sourceIdList[i] is cloned as cloneIdList[i], so both
        /// lists must stay the same length.
        /// </summary>
        private List<string> sourceIdList = new List<string>();
        private List<string> cloneIdList = new List<string>();
        List<CmdCloneGroup> groupCloneCmds = new List<CmdCloneGroup>();
        List<BaseObject> resultList = new List<BaseObject>();
        public CmdCloneSelection()
        {
            // The selection is read once, here, so later selection changes do not alter what
            // Execute clones.
            for (int i = 0; i < Selector.Instance.SelectedList.Count; ++i)
            {
                BaseObject bo = Selector.Instance.SelectedList[i].GetComponent<BaseObject>();
                if (bo.CompareTag("PlacementGroup"))
                {
                    groupCloneCmds.Add(new CmdCloneGroup(bo as PlacementGroup));
                }
                else
                {
                    sourceIdList.Add(bo.ID);
                    // Generating the ID now, not in Execute, keeps it stable across undo/redo and
                    // through serialization.
                    cloneIdList.Add(ObjectManager.Instance.GenObjectID());
                }
            }
        }
        /// <summary>
        /// Holds plain clones first, in selection order, followed by one result per group; it is
        /// empty until Execute runs and after UnExecute.
        /// </summary>
        public List<BaseObject> GetResultList()
        {
            return resultList;
        }
        public override void Execute()
        {
            // Cleared so repeated redo does not accumulate stale clones from earlier runs.
            resultList.Clear();
            for (int i = 0; i < sourceIdList.Count; ++i)
            {
                string srcID = sourceIdList[i];
                string clonedID = cloneIdList[i];
                BaseObject srcObj = ObjectManager.Instance.FindObject<BaseObject>(srcID);
                BaseObject clonedObj = srcObj.Clone(clonedID);
                //合成体要指定Parent，否则也要查询到根节点克隆                
                BaseObject parentObj = ObjectManager.Instance.FindObject<BaseObject>(srcObj.ParentObject.ID);
                clonedObj.ParentObject = parentObj;
                // Build runs only after ParentObject is assigned, so the clone is built with its
                // parent already set.
                clonedObj.Build();
                resultList.Add(clonedObj);
            }

            for (int i = 0; i < groupCloneCmds.Count; ++i)
            {
                groupCloneCmds[i].Execute();
                resultList.Add(groupCloneCmds[i].GetResult());
            }
        }

        public override void UnExecute()
        {
            resultList.Clear();
            // Clones are destroyed by their reserved IDs, so undo needs no references kept from
            // Execute.
            for (int i = 0; i < cloneIdList.Count; ++i)
            {
                string clonedId = cloneIdList[i];
                ObjectManager.Instance.DestroyObject(clonedId);

            }
            for (int i = 0; i < groupCloneCmds.Count; ++i)
            {
                groupCloneCmds[i].UnExecute();
                
            }
        }

        public override string ToJson()
        {
            JsonWriter writer = new JsonWriter();
            writer.WriteObjectStart();
            writer.WritePropertyName("cmd");
            writer.Write(CmdName);

            // Property names here must match the keys FromJson reads.
            writer.WritePropertyName("sourceIdList");
            writer.WriteArrayStart();
            for (int i = 0; i < sourceIdList.Count; ++i)
            {
                writer.Write(sourceIdList[i]);
            }
            writer.WriteArrayEnd();

            writer.WritePropertyName("cloneIdList");
            writer.WriteArrayStart();
            for (int i = 0; i < cloneIdList.Count; ++i)
            {
                writer.Write(cloneIdList[i]);
            }
            writer.WriteArrayEnd();

            writer.WritePropertyName("groupCloneCmds");
            writer.WriteArrayStart();
            for (int i = 0; i < groupCloneCmds.Count; ++i)
            {
                // Each group command is written as its own JSON string, so the array holds strings
                // rather than nested objects; FromJson parses each element before passing it to
                // CmdCloneGroup.FromJson.
                writer.Write(groupCloneCmds[i].ToJson());
            }
            writer.WriteArrayEnd();

            writer.WriteObjectEnd();
            return writer.ToString();
        }

        public override void FromJson(JsonData jsonData)
        {
            // Clearing first lets FromJson overwrite a command built from the live selection
            // without mixing in its IDs.
            sourceIdList.Clear();
            cloneIdList.Clear();
            groupCloneCmds.Clear();
            JsonData srcIdJsonData = jsonData["sourceIdList"];
            for (int i = 0; i < srcIdJsonData.Count; ++i)
            {
                JsonData tmpJsonData = srcIdJsonData[i];
                sourceIdList.Add(tmpJsonData.ToString());
            }
            JsonData clonedIdJsonData = jsonData["cloneIdList"];
            for (int i = 0; i < clonedIdJsonData.Count; ++i)
            {
                JsonData tmpJsonData = clonedIdJsonData[i];
                cloneIdList.Add(tmpJsonData.ToString());
            }
            JsonData groupCloneCmdsJson = jsonData["groupCloneCmds"];
            for (int i = 0; i < groupCloneCmdsJson.Count; ++i)
            {
                // An element can be either a JSON string, as ToJson writes, or an already nested
                // object; both are normalised to JsonData before CmdCloneGroup.FromJson.
                JsonData tmpJsonData = groupCloneCmdsJson[i].IsString ? JsonMapper.ToObject((string)groupCloneCmdsJson[i]) : groupCloneCmdsJson[i];
                CmdCloneGroup cmdCloneGroup = new CmdCloneGroup();
                cmdCloneGroup.FromJson(tmpJsonData);
                groupCloneCmds.Add(cmdCloneGroup);
            }

        }
    }
}
