using LitJson;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// 命令类：飘字
    /// Shows "text" as a floating text (UiTail) above the targeted object ("id"/"uid") or at the
    /// world point "pos". "config" styles it like a template's text widget, "offset" moves it in
    /// pixels, "time" is its lifetime in seconds (0 keeps it until DestroyTail) and "speed" how many
    /// pixels a second it rises. A new tail replaces the one shown. Undo removes it.
    /// </summary>
    public class CmdTail : ObjectCommand
    {
        protected string text = string.Empty;
        protected JsonData config;
        protected Vector3 pos = Vector3.zero;
        protected Vector2 offset = Vector2.zero;
        protected float time = 3;
        protected float speed = 20;

        private UiTail tail;

        public CmdTail()
        {
            dirtyScene = false;
        }

        public override void Execute()
        {
            BaseObject target = null;
            if (!string.IsNullOrEmpty(id) || !string.IsNullOrEmpty(userId))
            {
                target = FindObject();
                if (target == null)
                {
                    Debug.Log("Tail: object [" + id + userId + "] not found");
                    return;
                }
            }
            tail = UiTail.Create(text, config, target, pos, offset, time, speed);
        }

        public override void UnExecute()
        {
            if (tail != null)
            {
                tail.DestroyTail();
                tail = null;
            }
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            text = CommandJson.GetString(jsonData, "text");
            config = jsonData.ContainsKey("config") ? jsonData["config"] : null;
            pos = Vector3.zero;
            if (jsonData.ContainsKey("pos"))
            {
                pos = JsonConverter.ParseVector3(jsonData["pos"]);
            }
            offset = Vector2.zero;
            if (jsonData.ContainsKey("offset"))
            {
                offset = JsonConverter.ParseVector2(jsonData["offset"]);
            }
            CommandJson.Read(jsonData, "time", ref time);
            CommandJson.Read(jsonData, "speed", ref speed);
        }
    }
}
