/*
 * Opens existing lines for editing in the line tool and reports the tool's edits. FromJson reads
 * the line paths with their points, the page interface names and a delete string. Execute passes
 * the paths and two callbacks to the tool and registers the delete string for every line. Both
 * callbacks build an ExecuteHtmlInterface command in JSON and write it to the Unity log.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

namespace Dranonor
{
    public class CmdEditLines : ObjectCommand
    {
		// create param
		private List<PointPath> linePaths = new List<PointPath>();
        private string updateFunc = string.Empty;
        private string nameFunc = string.Empty;
        private string deleteString = string.Empty;

        public static string CmdName = "EditLines";
        public override void Execute()
        {
            // The tool is enabled before EditLine is called on it.
            if(!LineTool.Instance.enabled) {
                LineTool.Instance.enabled = true;
            }
            LineTool.Instance.EditLine(linePaths, UpdateFunc, NameFunc);
            if(!string.IsNullOrEmpty(deleteString)) {
                // The same delete string is registered for each line path.
                for(int i = 0; i < linePaths.Count; i++) {
                    LineTool.Instance.SetRequestDelete(linePaths[i].id, deleteString);
                }
            }
        }

        /// <summary>
        /// Builds the event payload: the event data, both positions on move_down, both names on
        /// rename, and the line's full point list when the tool knows the line. The result is
        /// logged, not run.
        /// </summary>
        private void UpdateFunc(PosPointParam param)
        {
            if(string.IsNullOrEmpty(updateFunc)) return;

            JsonData jsonCmd = new JsonData();
            jsonCmd["cmd"] = "ExecuteHtmlInterface";
            jsonCmd["interfaceName"] = updateFunc;
            jsonCmd["exArguments"] = new JsonData();

            JsonData dataJson = new JsonData();
            dataJson["lineId"] = param.lineId;
            dataJson["mode"] = param.mode;
            dataJson["idx"] = param.idx;
            dataJson["pos"] = Util.CreateJsonDataFromVector3(param.pos);
            if(param.mode == (int)PointPosEvent.move_down)
            {
                dataJson["newPos"] = Util.CreateJsonDataFromVector3(param.newPos);
                dataJson["oldPos"] = Util.CreateJsonDataFromVector3(param.oldPos);
            }
            else if(param.mode == (int)PointPosEvent.rename)
            {
                dataJson["newName"] = param.newName;
                dataJson["oldName"] = param.oldName;
            }

            // The point list is read from the tool when the callback runs, not from the paths
            // parsed in FromJson.
            PointPath linePath = LineTool.Instance.GetLinePath(param.lineId);
            if(linePath != null) {
                dataJson["pts"] = new JsonData();
                for(int i = 0; i < linePath.points.Count; i++)
                {
                    JsonData jsonData = new JsonData();
                    jsonData["id"] = linePath.points[i].id;
                    jsonData["name"] = linePath.points[i].name;
                    jsonData["pos"] = Util.CreateJsonDataFromVector3(linePath.points[i].pos);
                    dataJson["pts"].Add(jsonData);
                }
            }

            jsonCmd["exArguments"].Add(dataJson);
            UnityEngine.Debug.Log(jsonCmd.ToJson());
        }
        /// <summary>
        /// Logs the command when an interface name is set, and returns the name unchanged in both
        /// cases.
        /// </summary>
        private string NameFunc(string name)
        {
            if(string.IsNullOrEmpty(nameFunc)) return name;

            JsonData jsonCmd = new JsonData();
            jsonCmd["cmd"] = "ExecuteHtmlInterface";
            jsonCmd["interfaceName"] = nameFunc;
            jsonCmd["exArguments"] = new JsonData();

            JsonData dataJson = new JsonData();
            dataJson["name"] = name;

            jsonCmd["exArguments"].Add(dataJson);
            UnityEngine.Debug.Log(jsonCmd.ToJson());
            return name;
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            if(jsonData.ContainsKey("updatePageInterface")) {
                this.updateFunc = jsonData["updatePageInterface"].ToString();
            }
            if(jsonData.ContainsKey("namePageInterface")) {
                this.nameFunc = jsonData["namePageInterface"].ToString();
            }
            if(jsonData.ContainsKey("deleteString")) {
                this.deleteString = jsonData["deleteString"].ToString();
            }

            // Each line's id and pts, and each point's id, name and pos, are read without presence
            // checks, so each must be present.
            if(jsonData.ContainsKey("lineDatas")) {
                JsonData ld = jsonData["lineDatas"];
                for(int i = 0; i < ld.Count; i++) {
                    JsonData linePath = ld[i];
                    PointPath lp = new PointPath();
                    lp.id = linePath["id"].ToString();
                    JsonData points = linePath["pts"];
                    for(int j = 0; j < points.Count; j++) {
                        JsonData point = points[j];
                        LinePoint lpt = new LinePoint(point["id"].ToString(), point["name"].ToString(), Util.JsonToVector3(point["pos"]));
                        lp.points.Add(lpt);
                    }
                    // Paths are appended, so each FromJson call adds to the list.
                    this.linePaths.Add(lp);
                }
            }
        }
    }
}
