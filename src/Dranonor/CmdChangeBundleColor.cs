/*
 * Recolours every placement in the scene whose bundle ID equals the one read from JSON. It builds
 * a material setting that holds a material name, a colour or both, and hands it to the MatManager.
 * FromJson decides which parts apply: a key that is present turns its part on, and a missing key
 * leaves that part of the setting unset. Execute scans the whole ObjectManager list, not a
 * selection.
 */
using Vectrosity;
using UnityEngine;

namespace Dranonor
{
    public class CmdChangeBundleColor : BaseCommand
    {
        private string bid = string.Empty;
        private bool changeMat = false;

        /// <summary>
        /// Default material name, which FromJson restores whenever the "mat" key is absent.
        /// </summary>
        private string mat = "标准";

        private bool changeClr = false;

        private Color color = Color.white;

        public CmdChangeBundleColor()
            : base()
        {
           
        }

        public override void Execute()
        {
            for (int i = 0; i < ObjectManager.Instance.objectList.Count; ++i)
            {
                BaseObject bo = ObjectManager.Instance.objectList[i];
                if (bo is Placement)
                {
                    Placement plc = bo as Placement;
                    // Placements from every bundle are visited, and only exact string matches on
                    // the bundle ID are recoloured.
                    if (plc.BundleId == bid)
                    {
                        Recolour(plc, changeMat, mat, changeClr, color);
                    }
                }
            }
        }

        /// <summary>
        /// The placement takes the material mat (when changeMat) and the colour (when changeClr) as
        /// its own material setting, which the scene saves; the viewer's copy of this command uses it too.
        /// </summary>
        public static void Recolour(Placement plc, bool changeMat, string mat, bool changeClr, Color color)
        {
            MatManager.MatSetting setting = new MatManager.MatSetting();
            if (changeMat)
            {
                setting.name = mat;
            }
            if (changeClr)
            {
                setting.color = color;
            }
            MatManager.Instance.ReadyMatSetting(plc, setting);
        }

        public override void UnExecute()
        {
        }


        public override void FromJson(LitJson.JsonData jsonData)
        {
            base.FromJson(jsonData);
            if (jsonData.ContainsKey("bid"))
            {
                bid = jsonData["bid"].ToString();
            }

            // The flags are reset before reading, so a reused command does not keep a material or
            // colour from earlier JSON.
            changeMat = false;
            mat = "标准";
            if (jsonData.ContainsKey("mat"))
            {
                mat = jsonData["mat"].ToString();
                changeMat = true;
            }

            changeClr = false;
            if (jsonData.ContainsKey("color"))
            {
                color = StringConverter.ParseColor(jsonData["color"].ToString());
                changeClr = true;
            }
            
            
        }
    }
}
