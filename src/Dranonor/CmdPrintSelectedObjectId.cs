/*
 * Logs the ID of every object in the selector's current selection to the Unity console, in list
 * order. It carries no state of its own, serializes to JSON as just its command name, and undoing
 * it does nothing.
 */
using LitJson;
using System.Linq.Expressions;
using UnityEngine;
using System.Security.Cryptography;
using UnityEngine.PlayerLoop;

namespace Dranonor
{
    class CmdPrintSelectedObjectId : BaseCommand
    {
        private string msg;
        public static string CmdName = "PrintSelectedObjectId";

        public override void Execute()
        {
            for (int i = 0; i < Selector.Instance.SelectedList.Count; i++)
            {
                BaseObject obj = Selector.Instance.SelectedList[i];
                Debug.Log(obj.ID);
            }
        }

        public override void UnExecute()
        {
            
        }


        #region Json
        public override string ToJson()
        {
            // The output holds only the "cmd" key, e.g. {"cmd":"PrintSelectedObjectId"}, which is
            // why FromJson has nothing further to read.
            JsonWriter jw = new JsonWriter();
            jw.WriteObjectStart();
            jw.WritePropertyName("cmd"); jw.Write(CmdName);
            jw.WriteObjectEnd();
            return jw.ToString();
        }
        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
        }
        #endregion

    }

}
