/*
 * Waits for a number of seconds read from "time" instead of acting once: the constructor clears
 * oneShot, and Update reports true only when the elapsed time reaches timeMax.
 */
using Vectrosity;
using UnityEngine;

namespace Dranonor
{
    public class CmdSleep : BaseCommand
    {
        private float timeMax;
        private float time;

        public CmdSleep()
            : base()
        {
            oneShot = false;
        }

        public override void Execute()
        {
            
        }

        public override void UnExecute()
        {

        }

        public override string ToJson()
        {
            LitJson.JsonWriter write = new LitJson.JsonWriter();
            return write.ToString();
        }

        public override void FromJson(LitJson.JsonData jsonData)
        {
            if (jsonData.ContainsKey("time"))
            {
                timeMax = float.Parse(jsonData["time"].ToString());
            }
        }

        public override bool Update()
        {
            // Example: with a time of 1 at 60 frames per second, about 60 calls return false
            // before one returns true. With no "time" key, timeMax is 0 and the first call returns
            // true.
            if (time >= timeMax)
            {
                return true;
            }
            time += Time.deltaTime;
            return false;
        }
    }
}
