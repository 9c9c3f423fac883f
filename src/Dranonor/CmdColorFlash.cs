/*
 * Turns the colour flash on or off for every object the command targets, passing each one to the
 * type-matching SetColorFlash. Execute and UnExecute both go through Apply, which fetches the
 * targets with FindObjects at call time and skips null entries. FromJson fills the colour, the
 * enable flag and the period from the command record.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Starts or stops the colour flash of objects that can flash (placements, polygons, curve
    /// lines and long curve lines); other objects are skipped. "period" is the length of one
    /// flash in seconds. Undo does the opposite of Execute.
    /// </summary>
    public class CmdColorFlash : ObjectCommand
    {
        /// <summary>
        /// Default flash colour, used when neither the constructor nor a "color" entry sets one.
        /// </summary>
        protected Color color = new Color(0.8f, 0, 0);
        protected bool enable = true;
        protected float period = 1f;

        public CmdColorFlash()
        {
            dirtyScene = false;
        }

        /// <summary>
        /// This constructor leaves period at its default of one second.
        /// </summary>
        public CmdColorFlash(string objId, Color c, bool enableFlash) : this()
        {
            id = objId;
            color = c;
            enable = enableFlash;
        }

        public static void SetColorFlash(BaseObject bo, bool enableFlash, Color c, float time)
        {
            // Only the first matching type test runs, and an object of none of the four types is
            // left untouched.
            if (bo is Placement)
            {
                (bo as Placement).SetColorFlash(enableFlash, c, time);
            }
            else if (bo is Polygon)
            {
                (bo as Polygon).SetColorFlash(enableFlash, c, time);
            }
            else if (bo is LongCurveLine)
            {
                (bo as LongCurveLine).SetColorFlash(enableFlash, c, time);
            }
            else if (bo is CurveLine)
            {
                (bo as CurveLine).SetColorFlash(enableFlash, c, time);
            }
        }

        private void Apply(bool enableFlash)
        {
            List<BaseObject> boList = FindObjects();
            for (int i = 0; i < boList.Count; i++)
            {
                if (boList[i] != null)
                {
                    SetColorFlash(boList[i], enableFlash, color, period);
                }
            }
        }

        public override void Execute()
        {
            Apply(enable);
        }

        public override void UnExecute()
        {
            // Undo passes the opposite flag with the same colour and period, so a command that
            // started a flash stops it.
            Apply(!enable);
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            if (jsonData.ContainsKey("color"))
            {
                color = StringConverter.ParseColor(jsonData["color"].ToString());
            }
            // Reset before reading, so a record without "enable" starts the flash even on a reused
            // instance.
            enable = true;
            CommandJson.Read(jsonData, "enable", ref enable);
            CommandJson.Read(jsonData, "period", ref period);
        }
    }
}
