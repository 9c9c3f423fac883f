/*
 * Command that exports the single selected placement group as compressed JSON and hands it to the
 * web page hosting the player. Execute calls SaveSelectedSingleObjJson, which checks the
 * selection, serializes the group with the stored name and description through the edit scene
 * loader, and compresses the text. A null or empty result makes Execute do nothing. No undo is
 * defined here.
 */
using System;
using UnityEngine;
using Dranonor;
using LitJson;

namespace GallaTo
{
    public class CmdConvertGroupToBundle:ObjectCommand
    {
        private string modelName = string.Empty;

        private string modelDes = string.Empty;

        public CmdConvertGroupToBundle() { 
        
        }

        public CmdConvertGroupToBundle(string name, string des) { 
            modelName = name;
            modelDes = des;

        }

        public override void Execute()
        {
            string datas =  SaveSelectedSingleObjJson();
            if (!string.IsNullOrEmpty(datas))
            {
                string fName = Selector.Instance.SelectedList[0].name;
                // The save name joins the user ID and the current local time down to the second,
                // so two exports within the same second get the same name.
                string savename = UserInfo.userID + "_" + System.DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss");
               // ExternalCall invokes the page's JavaScript function diymodel with the save name
               // and the compressed data.
               Application.ExternalCall("diymodel", new object[] { savename, datas });
  
            }
        }

        public string SaveSelectedSingleObjJson()
        {
            // Exactly one selected object is required; zero or several log an error and return
            // null.
            if (Selector.Instance.SelectedList.Count == 1) {
                BaseObject bo = Selector.Instance.SelectedList[0];

                // Only placement groups can be exported; any other class logs an error and returns
                // null.
                if (bo.ClsID != ObjectFactory.CLSID_PLACEMENTGROUP) {
                    Debug.LogError("please select group object!");
                    return null;
                }

                EditSceneLoader esl = SceneLoader.Instance as EditSceneLoader;
                string orgin = esl.SaveSingleObjJson(bo,modelName,modelDes);
                Debug.Log(orgin);
                string ziped = Compression.CompressString(orgin);
                return ziped;
            }
            else {
                Debug.LogError("please select single group");
            }
            return null;
        }
    }
}
