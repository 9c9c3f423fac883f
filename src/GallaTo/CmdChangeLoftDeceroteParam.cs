/*
 * Records a change of a loft's decoration parameters as an undoable command. It keeps the loft ID
 * with the parameters from before and after the change. Execute applies the new set and UnExecute
 * the old one, and each then rebuilds the loft. ToJson and FromJson carry the ID and both sets, so
 * the command can be stored and made again later.
 */
using UnityEngine;
using Dranonor;

namespace GallaTo
{
    class CmdChangeLoftDeceroteParam : BaseCommand
    {
        public static string CmdName = "ChangeLoftDeceroteParam";

        LoftDecorateParam oldParam;
        LoftDecorateParam newParam;
        string loftId;

        public CmdChangeLoftDeceroteParam()
        {
        }

        /// <summary>
        /// Takes the before-state from the loft as it is now, so this must be called before the new
        /// parameters are applied to the loft. If no loft has this ID, only the ID is kept and both
        /// parameter fields stay unset.
        /// </summary>
        public CmdChangeLoftDeceroteParam(string id, LoftDecorateParam param)
        {
            loftId = id;
            Loft loft = ObjectManager.Instance.FindObject<Loft>(loftId);
            if (loft == null)
            {
                Debug.LogError("not find Route "  + id);
            }
            else
            {
                oldParam = loft.GetDecorateParam();
                newParam = param;
            }
        }

        /// <summary>
        /// Takes both states from the caller, for a loft whose parameters have already changed. The
        /// lookup here only checks that the loft exists.
        /// </summary>
        public CmdChangeLoftDeceroteParam(string id, LoftDecorateParam oParam, LoftDecorateParam nParam)
        {
            loftId = id;
            Loft loft = ObjectManager.Instance.FindObject<Loft>(loftId);
            if (loft == null)
            {
                Debug.LogError("not find Route " + id);
            }
            else
            {
                oldParam = oParam;
                newParam = nParam;
            }
        }

        /// <summary>
        /// Setting the parameters does not change the geometry by itself; Build regenerates the
        /// loft from them.
        /// </summary>
        public override void Execute()
        {
            Loft loft = ObjectManager.Instance.FindObject<Loft>(loftId);
            loft.SetDecorateParam(newParam);
            loft.Build();
        }

        public override void UnExecute()
        {
            Loft loft = ObjectManager.Instance.FindObject<Loft>(loftId);
            loft.SetDecorateParam(oldParam);
            loft.Build();
        }

        public override string ToJson()
        {
            LitJson.JsonWriter w = new LitJson.JsonWriter();
            w.WriteObjectStart();
            w.WritePropertyName("id");
            w.Write(loftId);


            // Each parameter set is written as a nested object, and FromJson reads it back under
            // the same name.
            w.WritePropertyName("oldDCP");
            w.WriteObjectStart();
            oldParam.SerializeToJson(w);
            w.WriteObjectEnd();

            w.WritePropertyName("newDCP");
            w.WriteObjectStart();
            newParam.SerializeToJson(w);
            w.WriteObjectEnd();

            w.WritePropertyName("cmd");
            w.Write(CmdName);
            w.WriteObjectEnd();
            return w.ToString();
        }

        public override void FromJson(LitJson.JsonData jsonData)
        {
            base.FromJson(jsonData);

            loftId = jsonData["id"].ToString();

            LitJson.JsonData od = jsonData["oldDCP"];
            // Fresh instances are made here because the parameterless constructor leaves both
            // fields unset.
            oldParam = new LoftDecorateParam();
            newParam = new LoftDecorateParam();
            oldParam.DeseriallizeFromJson(od);
            newParam.DeseriallizeFromJson(jsonData["newDCP"]);
        }
    }
}
