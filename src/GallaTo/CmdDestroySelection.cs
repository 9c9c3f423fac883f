/*
 * Deletes every object in the current selection as one undoable command. The constructor reads
 * Selector's list and builds a delete command for each item, chosen by tag or class ID. Walls,
 * corners, doors and windows, lines, loft points and text each use their own command, and items of
 * any other kind use CmdDestroyObject. Execute clears the selection and runs the commands in
 * order. UnExecute undoes them in reverse and then selects the deleted objects again, and the JSON
 * form stores the selected IDs and the nested commands as strings.
 */
using UnityEngine;
using LitJson;
using System.Collections.Generic;
using Dranonor;

namespace GallaTo
{
    class CmdDestroySelection : BaseCommand
    {
        public static string CmdName = "DestroySelection";
        /// <summary>
        /// Holds the ID of every selected item, doors and windows included, so undo can restore the
        /// selection.
        /// </summary>
        List<string> mIDList = new List<string>();
        /// <summary>
        /// Nested commands in execution order; UnExecute walks this list backwards.
        /// </summary>
        List<BaseCommand> mCmds = new List<BaseCommand>();
        public CmdDestroySelection()
        {
            // Marks the scene as changed by this command.
            dirtyScene = true;

            // This pass runs before the main one, so door and window commands sit ahead of every
            // wall command in mCmds. They execute before walls are destroyed and are undone after
            // walls are restored.
            for (int i = 0; i < Selector.Instance.SelectedList.Count; i++)
            {
                BaseObject item = Selector.Instance.SelectedList[i].GetComponent<BaseObject>();

               //门和窗是以children物体的形式表现出来的，包括点选和圈选
                if (item.CompareTag("DoorOrWindow"))
                {
                    mCmds.Add(new CmdDestroyDoorOrWin(item.ID));
                }
            }

            // A door or window matched by tag in the first pass gets no second command here.
            for (int i = 0; i < Selector.Instance.SelectedList.Count; i++)
            {
                BaseObject item = Selector.Instance.SelectedList[i].GetComponent<BaseObject>();
                mIDList.Add(item.ID);

                // Wall and corner deletions use commands that also rebuild rooms.
                if (item.CompareTag("Wall"))
                {
                    mCmds.Add(new CmdDestoryWallAndReBuildRooms(item.ID));
                }
                else if (item.CompareTag("WallCorner"))
                {
                    mCmds.Add(new CmdDestoryWallCornerAndReBuildRooms(item.ID));
                }
                else if (item.ClsID == ObjClassID.eDoorOrWin)
                {
                    //门窗
                    if (!item.CompareTag("DoorOrWindow"))
                        mCmds.Add(new CmdDestroyDoorOrWin(item.ID));
                }
                else if (item.ClsID == ObjClassID.ePipeLine)
                {   //管线
                    mCmds.Add(new CmdDestroyPipeLine(item.ID));
                }
                else if (item.ClsID == ObjClassID.ePipeLine_Leak)
                {   //失水管线
                    mCmds.Add(new CmdDestroyLeakWaterLine(item.ID));
                }
                else if (item.ClsID == ObjClassID.eRoute)
                {   //路线
                    mCmds.Add(new CmdDestroyRoute(item.ID));
                }
                else if (item.ClsID == ObjClassID.eCurveLine)
                {
                    mCmds.Add(new CmdDestoryCurveLine(item.ID));
                }
                else if (item.ClsID == ObjClassID.eCurveLinePoint)
                {
                    // If a curve point's line has only two vertices, removing one would leave a
                    // single vertex, so the whole line is deleted instead. Otherwise only the
                    // point is removed.
                    CurveLine curveLine = item.ParentObject as CurveLine;
                    if (curveLine.Vertices.Count == 2)
                    {
                        mCmds.Add(new CmdDestoryCurveLine(curveLine));
                    }
                    else
                    {
                        mCmds.Add(new CmdDelCurveLinePoint (item.ID));
                    }

                }
                else if (item.ClsID == ObjClassID.eTextInstance3D)
                {
                    // Text instances follow the same two-vertex rule, with their parent treated as
                    // a CurveLine.
                    CurveLine curveLine = item.ParentObject as CurveLine;
                    if (curveLine.Vertices.Count == 2)
                    {
                        mCmds.Add(new CmdDestoryCurveLine(curveLine));
                    }
                    else
                    {
                        mCmds.Add(new CmdDelCurveLinePoint(item.ID));
                    }

                }
                else if (item.ClsID == ObjClassID.eLoftPoint)
                {   //星球点
                    // A loft point follows a two-point rule: a loft with only two points is
                    // deleted whole, by the command that matches the loft's class. A loft with
                    // more points loses only this point.
                    LoftPoint loftPoint = item as LoftPoint;
                    Loft loft = item.ParentObject as Loft;
                    if (loft.PipePoints.Count == 2)
                    {
                        if (loft.ClsID == ObjClassID.eRoute)
                        {   //路线
                            // These whole-loft deletions run at once through CommandManager while
                            // this command is being built, rather than being added to mCmds. They
                            // are therefore not part of this command's Execute, UnExecute or JSON.
                            CommandManager.Instance.Execute(new CmdDestroyRoute(loft.ID));
                        } 
                        else if (loft.ClsID == ObjClassID.ePipeLine)
                        {   //管线
                            CommandManager.Instance.Execute(new CmdDestroyPipeLine(loft.ID));
                        }
                        else if (loft.ClsID == ObjClassID.ePipeLine_Leak)
                        {   //失水管线
                            CommandManager.Instance.Execute(new CmdDestroyLeakWaterLine(loft.ID));
                        }
                    }
                    else
                    {
                        mCmds.Add(new CmdDelLoftPoint(item.ID));
                    }
                }
                else if (item.ClsID == ObjClassID.eEffectText)
                {
                    //render-text
                    mCmds.Add(new CmdDestoryText3D(item.ID));
                }
                else
                { //一般常规情况
                    // Any item not matched above uses CmdDestroyObject, which is given the object
                    // itself rather than its ID.
                    mCmds.Add(new CmdDestroyObject(item));
                }
            }
        }

        public override void Execute()
        {
            // The selection is cleared before anything is destroyed.
            Selector.Instance.ClearSelection();
            for (int i = 0; i < mCmds.Count; i++)
            {
                    mCmds[i].Execute();
            }
        }
        public override void UnExecute()
        {
            // Undo runs in reverse, so later commands are undone first. Walls come back before the
            // doors and windows whose commands ran ahead of them.
            for (int i = mCmds.Count - 1; i > -1; i--)
            {
                mCmds[i].UnExecute();
            }

            // Each deleted object is found again by its saved ID and reselected, so undo also
            // restores the selection.
            for (int i = 0; i < mIDList.Count; i++)
            {
                BaseObject item = ObjectManager.Instance.FindObject<BaseObject>(mIDList[i]);
                Selector.Instance.Select(item); //with id match
            }
        }

        public override string ToJson()
        {
            LitJson.JsonWriter jsonWriter = new LitJson.JsonWriter();
            jsonWriter.WriteObjectStart();
            jsonWriter.WritePropertyName("cmd");
            jsonWriter.Write(CmdName);  

            jsonWriter.WritePropertyName("mIDList");
            jsonWriter.WriteArrayStart();
            for (int i = 0; i < mIDList.Count; i++)
            {
                jsonWriter.Write(mIDList[i]);
            }
            jsonWriter.WriteArrayEnd();
            
            // Nested commands are stored as JSON strings under the name newObjList.
            jsonWriter.WritePropertyName("newObjList");
            jsonWriter.WriteArrayStart();
            for (int i = 0; i < mCmds.Count; i++)
            {
                jsonWriter.Write(mCmds[i].ToJson());
            }
            jsonWriter.WriteArrayEnd();
            
            jsonWriter.WriteObjectEnd();
            return jsonWriter.ToString();
        }
        public override void FromJson(LitJson.JsonData jsonData)
        {
            mIDList.Clear();
            mCmds.Clear();

            LitJson.JsonData jList = jsonData["mIDList"];
            for (int i = 0; i < jList.Count; i++)
            {
                LitJson.JsonData item = jList[i];
                mIDList.Add(item.ToString());
            }

            LitJson.JsonData jsonMolds = jsonData["newObjList"];
            for (int i = 0; i < jsonMolds.Count; i++)
            {
                LitJson.JsonData itemData = LitJson.JsonMapper.ToObject(jsonMolds[i].ToString());
                BaseCommand iCmd = null;
                // Each entry is a JSON string written by ToJson and is parsed before "cmd" is
                // read.
                string type = itemData["cmd"].ToString();
                // Maps the nested command's name to an empty instance of the matching type, which
                // then reads its own fields from the parsed entry.
                if (type == CmdDestroyWall.CmdName)
                {
                    iCmd = new CmdDestroyWall();
                }
                else if (type == CmdDestroyDoorOrWin.CmdName)
                {
                    iCmd = new CmdDestroyDoorOrWin();
                }
                else if (type == CmdGenerateAllRooms.CmdName)
                {
                    iCmd = new CmdGenerateAllRooms();
                }
                else if (type == CmdDestroyWallCorner.CmdName)
                {
                    iCmd = new CmdDestroyWallCorner();
                }
                else if (type == CmdDestroyRoute.CmdName)
                {
                    iCmd = new CmdDestroyRoute();
                }
                else if (type == CmdDestroyPipeLine.CmdName)
                {
                    iCmd = new CmdDestroyPipeLine();
                }
                else if (type == CmdDestroyLeakWaterLine.CmdName)
                {
                    iCmd = new CmdDestroyLeakWaterLine();
                }
                else if (type == CmdDelLoftPoint.CmdName)
                {
                    iCmd = new CmdDelLoftPoint();
                }
                else if (type == CmdDestoryText3D.CmdName)
                {
                    iCmd = new CmdDestoryText3D();
                }
                else if (type == CmdDestroyObject.CmdName)
                {
                    iCmd = new CmdDestroyObject();
                }
                iCmd.FromJson(itemData);
                mCmds.Add(iCmd);
            }
        }
    }
}
