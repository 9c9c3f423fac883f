/*
 * Provides the route menu for pipeline objects, adding a radius field to the inherited parameter
 * panel. Opening the panel fills the field from the pipe and disables the simple handle. Finishing
 * an edit of the field rebuilds the pipe with the new section radius.
 */
using UnityEngine;
using Dranonor;
namespace QuameLor
{
    public class PiplineMenu : RouteMenu
    {
        protected UnityEngine.UI.InputField txtR;//管道半径
        private float oldR; //输入查看的原始数据

        LoftDecorateParam oldDecerateParam;
        /// <summary>
        /// Handles only pipeline-class objects whose tag string equals this menu's menuTag.
        /// </summary>
        public override bool CheckType(Dranonor.BaseObject bo)
        {
            return bo.ClsID == ObjectFactory.CLSID_PIPELINE && menuTag == bo.TagString;
        }

        protected override void Init()
        {
            base.Init();

            txtR = panelParam.transform.FindChild("txt_R/input").GetComponent<UnityEngine.UI.InputField>();

            // onEndEdit fires once when editing finishes, not on every keystroke.
            txtR.onEndEdit.AddListener(OnRadiusChange);
        }

        protected override void AcceptModify()
        {
        }

        public override void OnParam(UnityEngine.UI.Toggle toggle)
        {
            base.OnParam(toggle);
            if (toggle.isOn)
            {
                // Relies on loft being a PipeLine; the radius shown is its current SectionRadius.
                PipeLine p = loft as PipeLine;
                txtR.text = p.SectionRadius.ToString();
                oldDecerateParam = p.GetDecorateParam();
                if (SimpleHandle.Instance) SimpleHandle.Instance.Enabled(false);
            }
            else
            {
                if (SimpleHandle.Instance) SimpleHandle.Instance.Enabled(true);
            }
        }

        //增加添点
        public void OnAdd()
        {
            CloseParamPanel();
            Vector3 pos = PickManager.Instance.PickedPos;
            if (loft != null)
            {
                // A negative segment index means the picked point lies on no path segment; segment
                // j runs from PathPoints[j] to PathPoints[j + 1], and pos1 is their midpoint.
                int j = loft.GetPosOnWhichSegment(pos);
                if (j < 0) return;
                Vector3 pos1 = loft.PathPoints[j] + loft.PathPoints[j + 1];
                pos1 /= 2.0f;
            }

        }

        void OnRadiusChange(string input)
        {
            // float.Parse throws on text that is not a number, and the loft is rebuilt right after
            // the radius is set.
            loft.SetSectionRadius(float.Parse(input));
            loft.Build();
        }

    }
}
