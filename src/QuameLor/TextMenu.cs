/*
 * Edits a Text3D through a language-specific parameter panel with fields for the text, font size,
 * height above, rotation angle, and a vertical/horizontal toggle. Show keeps the selected Text3D,
 * and OnParam snapshots its parameter map and fills the fields. Each field's handler writes into
 * the Text3D on every change, calling Build only for angle and orientation changes. Closing the
 * panel runs AcceptModify, which compares the snapshot with the current parameter map.
 */
using Dranonor;
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using Beebyte.Obfuscator;

namespace QuameLor
{
    [Skip]
    public class TextMenu : BaseMenu
    {
        public GameObject panelParam_cn;
        public GameObject panelParam_en;
        public GameObject panelParam;
        public Toggle toggleParam;
        
        private Text3D text3D = null;
        /// <summary>
        /// Null until OnParam first opens the panel, where it is filled from GetParamInfo;
        /// AcceptModify compares it with a fresh map.
        /// </summary>
        private Dictionary<String,object> mOldParamMap = null;

        public InputField txtDes;
        public InputField txtSize;
        public InputField txtAbove;
        public InputField txtAngle;
        public Toggle tglHV;

        // Use this for initialization
		protected override void Init()
        {
            base.Init();
            menuTag = "Text3D";

            if (Language.language == "cn")
            {
                panelParam = panelParam_cn;
            }
            else
            {
                panelParam = panelParam_en;
            }

            txtDes = panelParam.transform.Find("txt_descrip/input").GetComponent<InputField>();
            txtSize = panelParam.transform.Find("txt_size/input").GetComponent<InputField>();
            txtAbove = panelParam.transform.Find("txt_above/input").GetComponent<InputField>();
            txtAngle = panelParam.transform.Find("txt_angle/input").GetComponent<InputField>();

            tglHV = panelParam.transform.Find("tgl_HorV").GetComponent<Toggle>();

            // onValueChange listeners fire on every keystroke, so edits show up live on the
            // Text3D.
            txtDes.onValueChange.AddListener(OnChangeText);
            txtSize.onValueChange.AddListener(OnChangeSize);
            txtAbove.onValueChange.AddListener(OnChangeAbove);
            txtAngle.onValueChange.AddListener(OnChangeAngle);

           tglHV.onValueChanged.AddListener(OnChangeHV);
        }

        // Use this for initialization
		void Start()
        {
			panelParam.SetActive (false);
		}

		public override Boolean Show (Boolean show,BaseObject obj)
        {
			base.Show (show,obj);
			
			CloseParamPanel ();
			
			if (show) {
                text3D = obj as Text3D;
			} 
            else 
            {
                text3D = null;
			}
			return show;
		}
		
		private void CloseParamPanel()
        {
			if (panelParam.activeSelf) {
				toggleParam.isOn = false;
			}
		}
		
		private void AcceptModify()
        {
			if (text3D == null)
				return ;

            if (NeedUpdate(mOldParamMap, text3D.GetParamInfo()))
            {
                Dictionary<String, object> paramMap = new Dictionary<string, object>();
                paramMap.Add(Text3D.FONTSIZE, text3D.GetFontSize());
                paramMap.Add(Text3D.COLOR, text3D.GetColor());
                paramMap.Add(Text3D.TEXT, text3D.Text);
                paramMap.Add(Text3D.SUSPEND, text3D.Suspend);
                paramMap.Add(Text3D.ROTETAY, text3D.RotateY);
                paramMap.Add(Text3D.ISVERTICAL, text3D.IsVertical);
            }
		}
		
		private Boolean NeedUpdate (Dictionary<String,object> dic1,Dictionary<String,object> dic2)
        {
			// A different count, or a key from dic1 missing in dic2, counts as a change; for
			// matching keys the values are compared with the object != operator.
			if (dic1.Count != dic2.Count)
            {
				return true;
			}
			
			foreach (KeyValuePair<String, object> kv in dic1)
            {
				if (dic2.ContainsKey(kv.Key))
                {
					if (dic2[kv.Key] != kv.Value)
                    {
                        return true;
					}
				}
                else
                {
					return true;
				}
			}
			
			return false;
		}

		public void OnParam (Toggle toggle)
        {
			if (toggle.isOn) {
				RectTransform panelParamRect = panelParam.transform as RectTransform;
				
				panelParamRect.anchoredPosition = GetDialogPos(panelParamRect);
				panelParam.SetActive (true);

                // The snapshot is taken before the fields are filled, and with no guard flag each
                // text assignment fires its listener and writes the shown value back; a Suspend of
                // 1.234, shown as 1.23, is written back as 1.23.
                mOldParamMap = text3D.GetParamInfo();

                txtDes.text = text3D.Text;
                txtSize.text = text3D.GetFontSize().ToString();
                txtAbove.text = text3D.Suspend.ToString("F2");
                txtAngle.text = text3D.RotateY.ToString();

                tglHV.isOn = text3D.IsVertical;

                if (SimpleHandle.Instance) SimpleHandle.Instance.Enabled(false);

            } 
            else 
            {
				AcceptModify();
				StartCoroutine(MiniMenu.Instance.CloseMenuOnEndFrame(panelParam));
                if (SimpleHandle.Instance) SimpleHandle.Instance.Enabled(true);
			}
		}

		public void OnDelete ()
        {
            CloseParamPanel();
            // CmdDestroySelection takes no argument, so text3D is not passed to it directly.
            CommandManager.Instance.Execute(new CmdDestroySelection());
		}

        private void OnChangeText (String input)
        {
            // There is no empty check here, so clearing the field clears the text.
            text3D.Text = input;
        }

        private void OnChangeSize (String input)
        {
            if (String.IsNullOrEmpty(input)) return;

            int fontSize;
            // Font size must parse as an integer, so input such as 12.5 is ignored.
            if (Int32.TryParse(input, out fontSize))
            {
                text3D.SetFontSize(fontSize);
            }
        }

        private void OnChangeAbove (String input)
        {
            if (String.IsNullOrEmpty(input)) return;

            float f;
            if (float.TryParse(input, out f))
            {
                text3D.Suspend = f;
            }
        }

        private void OnChangeAngle (String input)
        {
            if (String.IsNullOrEmpty(input)) return;

            float r;
            if (float.TryParse(input, out r))
            {
                // Angle and orientation changes call Build; the size and height handlers above do
                // not.
                text3D.RotateY = r;
                text3D.Build();
            }
        }

        private void OnChangeHV(Boolean tgl)
        {
            text3D.IsVertical = tgl;
            text3D.Build();
        }

    }
}
