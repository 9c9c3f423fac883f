using LitJson;

namespace Dranonor
{
    /// <summary>
    /// Enters the level of one object (world, building, floor plan or room) through LevelManager.
    /// The object comes from the constructor or from "id"/"uid" in JSON. Undo goes back to the
    /// object whose level was current before; both are kept by id, so objects rebuilt by other
    /// undos are still found.
    /// </summary>
    public class CmdChangeObjectLevel : ObjectCommand
    {
        public static string CmdName = "ChangeObjectLevel";

        private string prevId = string.Empty;

        public CmdChangeObjectLevel()
        {
            // Entering another level changes the view, not the scene.
            dirtyScene = false;
        }

        public CmdChangeObjectLevel(BaseObject bo) : this()
        {
            id = bo != null ? bo.ID : string.Empty;
        }

        public override void Execute()
        {
            BaseObject target = FindObject();
            if (target == null)
            {
                UnityEngine.Debug.LogWarning("ChangeObjectLevel: object [" + id + "] not found");
                return;
            }

            BaseObject cur = LevelManager.Instance.CurBaseObj;
            prevId = cur != null ? cur.ID : string.Empty;

            LevelManager.Instance.ChangeObjLevel(target);
        }

        public override void UnExecute()
        {
            if (string.IsNullOrEmpty(prevId))
            {
                return;
            }
            BaseObject prev = ObjectManager.Instance.FindObject(prevId);
            if (prev != null)
            {
                LevelManager.Instance.ChangeObjLevel(prev);
            }
        }

        public override string ToJson()
        {
            JsonWriter writer = new JsonWriter();
            writer.WriteObjectStart();
            writer.WritePropertyName("cmd");
            writer.Write(CmdName);
            writer.WritePropertyName("id");
            writer.Write(id);
            writer.WriteObjectEnd();
            return writer.ToString();
        }
    }
}
