/*
 * Exports the scene as a JSON string in one of three modes chosen by toggles and uploads it
 * through WebWork. Type 1 exports everything, type 2 only buildings and type 3 the layout, each
 * through ExportToDCV. The toggles are checked in that order, so the first one that is on decides
 * the mode.
 */
using UnityEngine;
using UnityEngine.UI;
using GallaTo;
using GallaTo.Export;
namespace GallaTo
{
    public class ExportDcvPanel : MonoBehaviour
    {
        public static ExportDcvPanel Instance { get; private set; }
        public Toggle type1;
        public Toggle type2;
        public Toggle type3;

        void Awake()
        {
            Instance = this;
            // A blank prefab (one the project lacks) gets the three type toggles, one choice of a
            // group, the whole scene first, and the export button.
            if (type1 == null)
            {
                ToggleGroup types = gameObject.AddComponent<ToggleGroup>();
                Toggle[] made = new Toggle[3];
                for (int i = 0; i < made.Length; i++)
                {
                    made[i] = new GameObject("type" + (i + 1)).AddComponent<Toggle>();
                    made[i].transform.SetParent(transform, false);
                    made[i].isOn = i == 0;
                    made[i].group = types;
                }
                type1 = made[0];
                type2 = made[1];
                type3 = made[2];
                Button export = new GameObject("export").AddComponent<Button>();
                export.transform.SetParent(transform, false);
                export.onClick.AddListener(Export);
            }
        }

        public void Export() {
            // Buildings-only export with no buildings shows a message and closes the panel without
            // uploading.
            if (type2.isOn && Dranonor.World.current.buildingList.Count == 0) {
                Dranonor.InfoPushPanel.Instance.ShowInfo(Language.get("场景没有自定义建筑，请添加建筑并重试!"), 3.0f);
                Close();
            }
            else
            {
                string strJson = string.Empty;
                if (type1.isOn) {
                    strJson = ExportToDCV.ExportToString();
                }
                else if (type2.isOn) {
                    strJson = ExportToDCV.ExportOnlyBuildingsToString();
                }
                else if (type3.isOn) {
                    strJson = ExportToDCV.ExportLayoutToString();
                }
                Dranonor.WebWork.Instance.UploadExportJsonData(strJson);
                
            }
            
        }

        public void Show()
        {
            this.gameObject.SetActive(true);
        }

        public void Close() {
            this.gameObject.SetActive(false);
        }
    }
}
