using UnityEngine;
using UnityEngine.UI;
using Dranonor;

namespace GallaTo
{
    /// <summary>
    /// The uGUI dialog of the prefab "PlanSettingPanel" that edits a floor's name and height.
    /// SetFloorPlan opens it on a floor; a finished edit goes into the floor at once, and the
    /// close button hides the dialog. Its fields are the InputFields "txt_name/input" and
    /// "txt_height/input" and the Button "btn_close", made when the prefab lacks them.
    /// </summary>
    public class PlanSettingPanel : MonoBehaviour
    {
        public static PlanSettingPanel Instance { get; private set; }

        FloorPlan plan;
        InputField txtName;
        InputField txtHeight;

        void Awake()
        {
            Instance = this;
            txtName = GUIPanel.FindOrMake<InputField>(transform, "txt_name/input");
            txtHeight = GUIPanel.FindOrMake<InputField>(transform, "txt_height/input");
            GUIPanel.FindOrMake<Button>(transform, "btn_close").onClick.AddListener(Close);

            txtName.onEndEdit.AddListener(OnChangeName);
            txtHeight.onEndEdit.AddListener(OnChangeHeight);
        }

        void Start()
        {
            if (plan == null)
                gameObject.SetActive(false);
        }

        /// <summary>
        /// Opens the dialog on plan with its current name and height; a null plan closes it.
        /// </summary>
        public void SetFloorPlan(FloorPlan plan)
        {
            this.plan = plan;
            if (plan == null)
            {
                Close();
                return;
            }
            txtName.text = plan.Name;
            txtHeight.text = plan.Height.ToString("F2");
            gameObject.SetActive(true);
        }

        public void Close()
        {
            plan = null;
            gameObject.SetActive(false);
        }

        void OnChangeName(string input)
        {
            if (plan == null)
                return;
            string name = input.Trim();
            // An empty name is refused and the field shows the floor's name again.
            if (string.IsNullOrEmpty(name))
            {
                txtName.text = plan.Name;
                return;
            }
            plan.Name = name;
        }

        void OnChangeHeight(string input)
        {
            if (plan == null)
                return;
            float height;
            // Only a positive number is taken; anything else shows the floor's height again.
            if (float.TryParse(input, out height) && height > 0f)
            {
                plan.Height = height;
            }
            else
            {
                txtHeight.text = plan.Height.ToString("F2");
            }
        }
    }
}
