/*
 * Command that shows or hides each PipeLine that ObjectManager returns for that type, according to
 * a flag read from JSON; undo does nothing.
 */
using Dranonor;
using UnityEngine;
using Vectrosity;

namespace GallaTo
{
    class CmdShowPipeLine : BaseCommand
    {
        public CmdShowPipeLine()
        {

        }

        public override void Execute()
        {
            var lst = ObjectManager.Instance.FindAllObjectByType_Ex<PipeLine>();
            for (int i = 0; i < lst.Count; ++ i)
            {
                lst[i].Show(shown);
            }
        }

        public override void UnExecute()
        {
        }

        public override void FromJson(LitJson.JsonData jsonData)
        {
            base.FromJson(jsonData);
            // Without a shown key the flag stays false, so Execute hides each pipe in the list.
            shown = false;
            if (jsonData.ContainsKey("shown"))
            {
                shown = bool.Parse(jsonData["shown"].ToString());
            }
        }

        private bool shown;
    }
}
