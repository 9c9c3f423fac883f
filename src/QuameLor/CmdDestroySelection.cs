/*
 * Deletes the current selection as one undoable command. It builds one CmdDestroyObject per
 * selected object and runs them together. Undo replays those commands in reverse and then
 * reselects the restored objects by their recorded IDs. The IDs and sub-commands serialize to JSON
 * and rebuild from it.
 */
using System.Collections.Generic;
using Dranonor;
using LitJson;

namespace QuameLor
{
    class CmdDestroySelection : BaseCommand
    {
        public static string CmdName = "DestroySelection";

        private List<string> mIDList = new List<string>();
        private List<BaseCommand> mCmds = new List<BaseCommand>();

        /// <summary>
        /// The selection is captured at construction; mIDList and mCmds are filled in the same
        /// order, one entry per selected object.
        /// </summary>
        public CmdDestroySelection()
        {
            dirtyScene = false;
            for (int i = 0; i < Selector.Instance.SelectedList.Count; ++i)
            {
                BaseObject obj = Selector.Instance.SelectedList[i].GetComponent<BaseObject>();
                mIDList.Add(obj.ID);
                mCmds.Add(new CmdDestroyObject(obj));
            }
        }

        public override void Execute()
        {
            // The selection is emptied before anything is destroyed, so it never refers to
            // destroyed objects.
            Selector.Instance.ClearSelection();
            for (int i = 0; i < mCmds.Count; ++i)
            {
                mCmds[i].Execute();
            }
        }

        public override void UnExecute()
        {
            // Undo runs in reverse order of Execute, restoring objects last-destroyed-first.
            for (int i = mCmds.Count - 1; i > -1; --i)
            {
                mCmds[i].UnExecute();
            }
            // Reselection runs only after every object is restored, since each is looked up by ID
            // in ObjectManager.
            for (int i = 0; i < mIDList.Count; ++i)
            {
                BaseObject obj = ObjectManager.Instance.FindObject<BaseObject>(mIDList[i]);
                Selector.Instance.Select(obj);
            }
        }

        public override string ToJson()
        {
            JsonWriter writer = new JsonWriter();

            writer.WriteObjectStart();
            writer.WritePropertyName("cmd");
            writer.Write(CmdName);

            writer.WritePropertyName("mIDList");
            writer.WriteArrayStart();
            for (int i = 0; i < mIDList.Count; ++i)
            {
                writer.Write(mIDList[i]);
            }
            writer.WriteArrayEnd();

            // Each sub-command is stored as its own JSON string; FromJson reparses every element
            // with JsonMapper.ToObject.
            writer.WritePropertyName("newObjList");
            writer.WriteArrayStart();
            for (int i = 0; i < mCmds.Count; ++i)
            {
                writer.Write(mCmds[i].ToJson());
            }
            writer.WriteArrayEnd();

            writer.WriteObjectEnd();
            return writer.ToString();
        }

        public override void FromJson(JsonData jsonData)
        {
            mIDList.Clear();
            mCmds.Clear();
            JsonData idListJson = jsonData["mIDList"];

            for (int i = 0; i < idListJson.Count; ++i)
            {
                var replaceIdJson = idListJson[i];
                mIDList.Add(replaceIdJson.ToString());
            }
            JsonData addObjListJson = jsonData["newObjList"];

            for (int i = 0; i < addObjListJson.Count; ++i)
            {
                JsonData objJsonData = JsonMapper.ToObject(addObjListJson[i].ToString());
                BaseCommand cmd = null;
                string cmdName = objJsonData["cmd"].ToString();

                // The sub-command type is chosen from the "cmd" name that each sub-command wrote
                // in its ToJson; CmdDestroyObject is the one type built here.
                if (cmdName == CmdDestroyObject.CmdName)
                {
                    cmd = new CmdDestroyObject();
                }
                cmd.FromJson(objJsonData);
                mCmds.Add(cmd);
            }
        }
    }
}
