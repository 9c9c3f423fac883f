/*
 * Fills the world with test placements, a row of 1000 per Execute. Each object is placed at x
 * equal to its loop index and at the current baseZ row. Its id comes from a running counter. Both
 * counters are static, so every instance shares them, and each call starts a new row.
 */
using LitJson;
using UnityEngine;
using Dranonor;

namespace GallaTo
{
    public class CmdTestCreateBuild : BaseCommand
    {
        /// <summary>
        /// Ids start at "100": the first Execute uses "100" to "1099" and the next starts at
        /// "1100".
        /// </summary>
        private static int baseIdx = 100;
        private static int baseZ = 0;

        public CmdTestCreateBuild()
        {
        }

        public override void Execute()
        {
            string json = "{\"pos\":\"1,2,3\",\"rot\":\"1,2,3,4\",\"scl\":\"1,2,3\"}";

            JsonData jsonData = JsonMapper.ToObject(json);
            for (int i = 0; i < 1000; ++i)
            {
                // Objects sit one unit apart on X, from 0 to 999.
                Vector3 pos = new Vector3(i * 1, 0, baseZ);
                Quaternion rot = Quaternion.identity;
                Vector3 scl = Vector3.one;
                Placement p = ObjectManager.Instance.CreateObject<Placement>(baseIdx++.ToString(), World.current);
                p.BuildParam("test", "16F92CA512E74D1EB1ACB39D22789823", pos, rot, scl);

                if (jsonData.ContainsKey("pos"))
                {
                    pos = StringConverter.ParseVector3((string)jsonData["pos"]);
                }
                if (jsonData.ContainsKey("rot"))
                {
                    rot = StringConverter.ParseQuaternion((string)jsonData["rot"]);
                }
                if (jsonData.ContainsKey("scl"))
                {
                    scl = StringConverter.ParseVector3((string)jsonData["scl"]);
                }
            }
            // Moves later rows back by 10, so a second Execute places its row at z = 10.
            baseZ += 10;
        }

        public override void UnExecute()
        {
        }

        public override string ToJson()
        {
            // Writes an empty JSON object, "{}", because this command keeps no settings.
            JsonWriter jw = new JsonWriter();

            jw.WriteObjectStart();
            jw.WriteObjectEnd();

            return jw.ToString();
        }

        public override void FromJson(JsonData jsonData)
        {
        }
    }
}
