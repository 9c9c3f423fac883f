/*
 * Records a colour change on a loft as an undoable command, keeping the loft ID with the colour
 * from before and after. Execute and UnExecute look the loft up again by ID on each call and set
 * one colour or the other. The JSON form stores both colours as strings.
 */
using UnityEngine;
using Dranonor;

namespace GallaTo
{
    class CmdChangeRouteColor : BaseCommand
    {
        public static string CmdName = "ChangeRouteColor";

        Color oldColor;
        Color newColor;
        string mID;

        public CmdChangeRouteColor()
        {
        }

        /// <summary>
        /// The old colour is read from the loft here, so the command must be made before the new
        /// colour is applied.
        /// </summary>
        public CmdChangeRouteColor(string id, Color color)
        {
            mID = id;
            Loft route = ObjectManager.Instance.FindObject<Loft>(mID);
            if (route == null)
            {
                Debug.LogError("not find Route " + id);
            }
            else
            {
                oldColor = route.GetColor();
                newColor = color;
            }
        }

        /// <summary>
        /// Only the colour is set; no rebuild of the loft follows.
        /// </summary>
        public override void Execute()
        {
            Loft route = ObjectManager.Instance.FindObject<Loft>(mID);
            route.SetColor(newColor);
        }

        public override void UnExecute()
        {
            Loft route = ObjectManager.Instance.FindObject<Loft>(mID);
            route.SetColor(oldColor);
        }

        public override string ToJson()
        {
            LitJson.JsonWriter w = new LitJson.JsonWriter();
            w.WriteObjectStart();
            w.WritePropertyName("id");
            w.Write(mID);
            // Colours are written as text through StringConverter, and FromJson parses them back
            // with ParseColor.
            w.WritePropertyName("oldCol");
            w.Write(StringConverter.ToString(oldColor));
            w.WritePropertyName("newCol");
            w.Write(StringConverter.ToString(newColor));
            w.WritePropertyName("cmd");
            w.Write(CmdName);
            w.WriteObjectEnd();
            return w.ToString();
        }

        public override void FromJson(LitJson.JsonData jsonData)
        {
            base.FromJson(jsonData);

            mID = jsonData["id"].ToString();
            oldColor = StringConverter.ParseColor(jsonData["oldCol"].ToString());
            newColor = StringConverter.ParseColor(jsonData["newCol"].ToString());
        }
    }
}
