/*
 * Handles pipe lofts on top of RouteMenu. Opening the parameter panel shows the current section
 * radius, stores the decorate parameters as a baseline and disables SimpleHandle. Radius edits
 * rebuild the pipe at once, and AcceptModify records the baseline-to-current change as one
 * command. OnAdd inserts a path point at the middle of the clicked segment.
 */
using Jurassic;
using UnityEngine;
using UnityEngine.UI;
using Dranonor;


namespace GallaTo
{
    public class PiplineMenu : RouteMenu
    {
        /// <summary>
        /// Baseline set in OnParam and used by AcceptModify as the old value.
        /// </summary>
        LoftDecorateParam oldDecerateParam;

        protected InputField txtR;
        float oldR;

        public PiplineMenu()
        {
        }

        protected override void Init()
        {
            base.Init();
            this.txtR = this.panelParam.transform.FindChild("txt_R/input").GetComponent<InputField>();
            this.txtR.onEndEdit.AddListener(this.OnRadiusChange);
        }

        public override bool CheckType(BaseObject bo)
        {
            // Both conditions must hold: the class id is lofting_pipe and the object's tag matches
            // this menu's tag.
            return bo.ClsID == ModelID.lofting_pipe && this.menuTag == bo.TagString;
        }

        protected override void AcceptModify()
        {
            CommandManager.Instance.Push(new CmdChangeLoftDeceroteParam(this.loft.ID, this.oldDecerateParam, this.loft.GetDecorateParam()));
        }

        public override void OnParam(Toggle toggle)
        {
            // Base handling runs first; the radius and baseline are then taken only when opening.
            base.OnParam(toggle);
            if (toggle.isOn)
            {
                PipeLine pipe = this.loft as PipeLine;
                this.txtR.text = pipe.SectionRadius.ToString();
                this.oldDecerateParam = pipe.GetDecorateParam();
                if (SimpleHandle.Instance)
                    SimpleHandle.Instance.Enabled(false);
            }
            else
            {
                if (SimpleHandle.Instance)
                    SimpleHandle.Instance.Enabled(true);
            }
        }

        public void OnAdd()
        {
            CloseParamPanel();
            Vector3 pos = PickManager.Instance.PickedPos;
            if (this.loft != null)
            {
                // A negative index means the pick is on no segment, and nothing is added. For
                // segment 2 the new point is the average of path points 2 and 3, inserted at index
                // 3.
                int ndxSegment = this.loft.GetPosOnWhichSegment(pos);
                if (ndxSegment < 0)
                {
                    return;
                }

                Vector3 ptNew = this.loft.PathPoints[ndxSegment] + this.loft.PathPoints[ndxSegment + 1];
                ptNew /= 2;
                CommandManager.Instance.Execute(new CmdAddPipePoint(this.loft.ID, ptNew, ndxSegment + 1));
            }
        }

        /// <summary>
        /// Runs when editing ends. Text that does not parse is ignored, and the change is recorded
        /// only through AcceptModify.
        /// </summary>
        private void OnRadiusChange(string input)
        {
            float radius;
            if (!float.TryParse(input, out radius))
                return;
            this.loft.SetSectionRadius(radius);
            this.loft.Build();
        }
    }
}
