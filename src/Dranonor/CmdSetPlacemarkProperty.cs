using LitJson;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// 命令类：设置图标属性
    /// Sets one property of a placemark's widget ("widgetName"), or of the placemark itself when
    /// no widget is named. As with SetWidgetProperty, "property" gets the "External" prefix, so
    /// "text" sets ExternalText. The placemark builds over several frames, so while it is still
    /// building the command waits for it. Undo puts the old value back.
    /// </summary>
    public class CmdSetPlacemarkProperty : BaseCommand
    {
        protected string placemarkId = string.Empty;
        protected string widgetName = string.Empty;
        protected string property = string.Empty;
        protected JsonData value;

        private Object target;
        private object oldValue;
        private bool hasOldValue = false;

        public CmdSetPlacemarkProperty()
        {
            oneShot = false;
            dirtyScene = false;
        }

        /// <summary>
        /// Updates to wait at most for the placemark to be built.
        /// </summary>
        private const int MaxWaitUpdates = 600;
        private int waitedUpdates = 0;

        /// <summary>
        /// Waits while the placemark exists but is not built yet, then runs once. A placemark
        /// that never finishes building is given up on after MaxWaitUpdates updates.
        /// </summary>
        public override bool Update()
        {
            Placemark pm = FindPlacemark();
            if (pm != null && !pm.IsBuild && waitedUpdates < MaxWaitUpdates)
            {
                waitedUpdates++;
                return false;
            }
            waitedUpdates = 0;
            Execute();
            return true;
        }

        private Placemark FindPlacemark()
        {
            Placemark pm;
            if (PlacemarkManager.Instance.PlacemarkDict.TryGetValue(placemarkId, out pm))
            {
                return pm;
            }
            return null;
        }

        private Object FindTarget(Placemark pm)
        {
            if (string.IsNullOrEmpty(widgetName))
            {
                return pm;
            }
            Object widget = pm.GetText(widgetName);
            if (widget == null) widget = pm.GetImage(widgetName);
            if (widget == null) widget = pm.GetProgress(widgetName);
            if (widget == null) widget = pm.GetButton(widgetName);
            if (widget == null) widget = pm.GetToggle(widgetName);
            if (widget == null) widget = pm.GetPropList(widgetName);
            return widget;
        }

        public override void Execute()
        {
            Placemark pm = FindPlacemark();
            if (pm == null)
            {
                Debug.LogError("SetPlacemarkProperty: placemark [" + placemarkId + "] not found");
                return;
            }
            target = FindTarget(pm);
            if (target == null)
            {
                Debug.LogError("SetPlacemarkProperty: widget [" + widgetName + "] not found in placemark [" + placemarkId + "]");
                return;
            }

            hasOldValue = false;
            try
            {
                oldValue = Util.GetPropertyByPath(target, property);
                hasOldValue = true;
            }
            catch (System.Exception)
            {
                // A property that can only be written has no old value to restore.
            }

            Util.SetPropertyByPath(target, property, Util.GetValueByJsonData(value));
        }

        public override void UnExecute()
        {
            if (target != null && hasOldValue)
            {
                Util.SetPropertyByPath(target, property, oldValue);
            }
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            placemarkId = CommandJson.GetString(jsonData, "placemarkId");
            widgetName = CommandJson.GetString(jsonData, "widgetName");
            if (jsonData.ContainsKey("property"))
            {
                property = "External" + jsonData["property"].ToString();
            }
            value = jsonData.ContainsKey("value") ? jsonData["value"] : null;
        }
    }
}
