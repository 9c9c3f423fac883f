using LitJson;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// 命令类：设置鼠标光标
    /// Sets the mouse cursor to the texture "icon" (a Resources path, or a key of the placemark
    /// texture buffer) with its click point at "hotSpot" (pixels, [x, y]). No icon, or "reset",
    /// brings back the system cursor. Undo also brings back the system cursor, as the engine
    /// cannot report the cursor in use.
    /// </summary>
    public class CmdSetCursor : BaseCommand
    {
        protected string icon = string.Empty;
        protected Vector2 hotSpot = Vector2.zero;
        protected bool reset = false;

        public CmdSetCursor()
        {
            dirtyScene = false;
        }

        public override void Execute()
        {
            if (reset || string.IsNullOrEmpty(icon))
            {
                Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
                return;
            }

            Texture2D tex = null;
            if (PlacemarkManager.Instance != null)
            {
                tex = PlacemarkManager.Instance.GetBufferTexture(icon);
            }
            if (tex == null)
            {
                tex = Resources.Load<Texture2D>(icon);
            }
            if (tex == null)
            {
                Debug.LogError("SetCursor: cursor texture [" + icon + "] not found");
                return;
            }
            Cursor.SetCursor(tex, hotSpot, CursorMode.Auto);
        }

        public override void UnExecute()
        {
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            icon = CommandJson.GetString(jsonData, "icon");
            hotSpot = Vector2.zero;
            if (jsonData.ContainsKey("hotSpot"))
            {
                hotSpot = JsonConverter.ParseVector2(jsonData["hotSpot"]);
            }
            reset = false;
            CommandJson.Read(jsonData, "reset", ref reset);
        }
    }
}
