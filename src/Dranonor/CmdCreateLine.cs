/*
 * Starts interactive creation of one line through the line tool and relays the tool's edits as
 * JSON commands. FromJson sets the line id, the optional page interface names and the delete
 * string. Execute hands the path and two callbacks to the tool, which calls UpdateFunc on point
 * events and NameFunc with a name. Each callback builds an ExecuteHtmlInterface command and runs
 * it through the command manager.
 */
using UnityEngine;
using LitJson;

namespace Dranonor
{
    public class CmdCreateLine : ObjectCommand
    {
		// create param
		private PointPath linePath = new PointPath();
        private string updateFunc = string.Empty;
        private string nameFunc = string.Empty;
        private string deleteString = string.Empty;

        public static string CmdName = "CreateLine";
        public override void Execute()
        {
            // The tool is enabled before use, since CreateLine is called on it straight after.
            if(!LineTool.Instance.enabled) {
                LineTool.Instance.enabled = true;
            }
            LineTool.Instance.CreateLine(linePath, UpdateFunc, NameFunc);
            if(!string.IsNullOrEmpty(deleteString)) {
                // Registered under the line id read in FromJson, once the line has been created.
                LineTool.Instance.SetRequestDelete(linePath.id, deleteString);
            }
        }

        private void UpdateFunc(PosPointParam param) {
            // With no interface name the point event is dropped.
            if(string.IsNullOrEmpty(updateFunc)) return;

            JsonData jsonCmd = new JsonData();
            jsonCmd["cmd"] = "ExecuteHtmlInterface";
            jsonCmd["interfaceName"] = updateFunc;
            // exArguments holds one object: the event data, plus the full current point list when
            // the tool still knows the line.
            jsonCmd["exArguments"] = new JsonData();

            JsonData dataJson = new JsonData();
            dataJson["lineId"] = param.lineId;
            dataJson["mode"] = param.mode;
            dataJson["idx"] = param.idx;
            dataJson["pos"] = Util.CreateJsonDataFromVector3(param.pos);
            // Only move_down events carry both positions, and only rename events carry both names.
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
            CommandManager.Instance.RunJson(jsonCmd, true);
        }
        private string NameFunc(string name)
        {
            // With no interface name nothing is sent; in both cases the tool gets the same name
            // back.
            if(string.IsNullOrEmpty(nameFunc)) return name;

            JsonData jsonCmd = new JsonData();
            jsonCmd["cmd"] = "ExecuteHtmlInterface";
            jsonCmd["interfaceName"] = nameFunc;
            jsonCmd["exArguments"] = new JsonData();

            JsonData dataJson = new JsonData();
            dataJson["name"] = name;

            jsonCmd["exArguments"].Add(dataJson);
            CommandManager.Instance.RunJson(jsonCmd, true);
            return name;
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
			// lineId is read without a presence check, so every CreateLine record must have it.
			this.linePath.id = jsonData["lineId"].ToString();
            if(jsonData.ContainsKey("updatePageInterface")) {
				this.updateFunc = jsonData["updatePageInterface"].ToString();
			}
            if(jsonData.ContainsKey("namePageInterface")) {
                this.nameFunc = jsonData["namePageInterface"].ToString();
            }
            if(jsonData.ContainsKey("deleteString")) {
                this.deleteString = jsonData["deleteString"].ToString();
            }
        }
    }
}
