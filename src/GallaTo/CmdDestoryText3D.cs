/*
 * Undoable command that deletes a Text3D by id and, on undo, recreates it from a memento taken
 * before the deletion. The memento is serialized inside the command's JSON under mem, so a loaded
 * command can still undo.
 */
using Dranonor;
using LitJson;

namespace GallaTo
{
    class CmdDestoryText3D : Dranonor.BaseCommand
    {
        public CmdDestoryText3D()
        {
            mMem = new Text3D.Text3DMemento();
        }

        /// <summary>
        /// Must run while the Text3D still exists, because the memento is captured here and Execute
        /// destroys the object.
        /// </summary>
        public CmdDestoryText3D(string id)
        {
            Text3D text = ObjectManager.Instance.FindObject<Text3D>(id);
            mMem = text.CreateMemento();
            this.mID = id;
        }

        public static string CmdName = "DestoryText3D";

        public override void Execute()
        {
            ObjectManager.Instance.DestroyObject(mID);
        }

        /// <summary>
        /// Finds the parent through the memento's parent id and recreates the text there under its
        /// old id, so commands that look it up by id reach it again. It then restores state and
        /// rebuilds.
        /// </summary>
        public override void UnExecute()
        {
            BaseObject parent = ObjectManager.Instance.FindObject<BaseObject>(mMem.GetParentID());
            Text3D text = Text3D.Create(mMem.GetID(),parent);
            text.RestoreMemento(mMem);
            text.Build();
        }

        public override string ToJson()
        {
            var writer = new LitJson.JsonWriter();
            writer.WriteObjectStart();
            {
                writer.WritePropertyName("cmd");
                writer.Write(CmdName);

                writer.WritePropertyName("id");
                writer.Write(mID);

                writer.WritePropertyName("mem");
                writer.WriteObjectStart();
                mMem.SerializeToJson(writer);
                writer.WriteObjectEnd();
            }
            writer.WriteObjectEnd();
            return writer.ToString();
        }

        public override void FromJson(JsonData jsonData)
        {
            mID = jsonData["id"].ToString();
            var mem = jsonData["mem"];
            mMem.DeseriallizeFromJson(mem);
        }

        private IMemento mMem;//备忘录，用于撤销时重建text3D
        private string mID;//要销毁的text3D的ID
    }
}
