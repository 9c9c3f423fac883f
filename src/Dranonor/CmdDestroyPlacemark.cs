/*
 * Removes placemarks through PlacemarkManager and has no undo, because UnExecute is empty.
 * FromJson sets all three targets. In Execute, "all" takes precedence; otherwise the single id and
 * the id list are both processed.
 */
using LitJson;

namespace Dranonor
{
    /// <summary>
    /// 命令类：删除图标
    /// Destroys the placemark named by "placemarkId" (or "id"), or each one in "placemarkIds", or every
    /// placemark when "all" is true. An unknown id is only logged.
    /// </summary>
    public class CmdDestroyPlacemark : BaseCommand
    {
        protected string placemarkId = string.Empty;
        protected JsonData placemarkIds;
        protected bool all = false;

        public CmdDestroyPlacemark()
        {
            dirtyScene = false;
        }

        public override void Execute()
        {
            if (all)
            {
                PlacemarkManager.Instance.ClearAll();
                // After ClearAll, the single id and the id list are not processed.
                return;
            }
            if (!string.IsNullOrEmpty(placemarkId))
            {
                PlacemarkManager.Instance.DestroyPlacemark(placemarkId);
            }
            // A "placemarkIds" value that is not a JSON array is ignored. Each element is turned
            // into an id with ToString.
            if (placemarkIds != null && placemarkIds.IsArray)
            {
                for (int i = 0; i < placemarkIds.Count; i++)
                {
                    PlacemarkManager.Instance.DestroyPlacemark(placemarkIds[i].ToString());
                }
            }
        }

        public override void UnExecute()
        {
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            placemarkId = CommandJson.GetString(jsonData, "placemarkId");
            if (string.IsNullOrEmpty(placemarkId))
            {
                placemarkId = CommandJson.GetString(jsonData, "id");
            }
            placemarkIds = jsonData.ContainsKey("placemarkIds") ? jsonData["placemarkIds"] : null;
            // Reset so that a reused instance does not keep an earlier true.
            all = false;
            CommandJson.Read(jsonData, "all", ref all);
        }
    }
}
