/*
 * An undoable merge that moves the contents of one floor plan into another. The constructor
 * records the IDs of the source plan's groups, placements, doors or windows, corners, walls,
 * rooms, routes, pipelines, leak-water lines, lines, 3D texts and waypoints. It also records the
 * vertical gap between the two plans' Offsets. Execute gives these objects to the destination,
 * shifted by that gap. UnExecute runs the same move back with the gap negated, using the same
 * recorded IDs, so both directions move exactly the objects the source held when the command was
 * built.
 */
using System.Collections.Generic;
using UnityEngine;
using Dranonor.Walk;
using Dranonor;
using LitJson;
using System;

namespace GallaTo
{
        class CmdMergeFloorPlan : BaseCommand
        {
                bool bClone;
                string srcId;
                string destId;

                /// <summary>
                /// Destination Offset minus source Offset, used as the Y shift. Example: a source
                /// at 0 and a destination at 3 give 3, so moved objects rise by 3 and undo lowers
                /// them by 3.
                /// </summary>
                float offset;

                /// <summary>
                /// Pairs an object ID with its world position at the time it was recorded.
                /// </summary>
                class ID_Pos
                {
                        public string id;
                        public Vector3 pos;

                        public ID_Pos(string id, Vector3 pos)
                        {
                                this.id = id;
                                this.pos = pos;
                        }
                }
                /// <summary>
                /// One list per kind of object, filled by FloorPlanRecord and walked by
                /// MoveFloorPlan. Each object is looked up again by its ID on every move.
                /// </summary>
                List<ID_Pos> _groupList = new List<ID_Pos>();
                List<ID_Pos> _placeList = new List<ID_Pos>();
                List<ID_Pos> _cornerList = new List<ID_Pos>();
                List<ID_Pos> _doorOrWinList = new List<ID_Pos>();
                List<ID_Pos> _wallList = new List<ID_Pos>();
                List<ID_Pos> _roomList = new List<ID_Pos>();
                List<ID_Pos> _routeList = new List<ID_Pos>();
                List<ID_Pos> _text3DList = new List<ID_Pos>();
                List<ID_Pos> _wayPointList = new List<ID_Pos>();
                List<ID_Pos> _pipeLineList = new List<ID_Pos>();
                List<ID_Pos> _leakWaterLineList = new List<ID_Pos>();
                List<ID_Pos> _lineList = new List<ID_Pos>();

                public CmdMergeFloorPlan(FloorPlan srcPlan, FloorPlan destPlan) : this(srcPlan, destPlan, false)
                {
                }

                protected CmdMergeFloorPlan(FloorPlan srcPlan, FloorPlan destPlan, bool bClone)
                {
                        this.srcId = srcPlan.ID;
                        this.destId = destPlan.ID;
                        this.bClone = bClone;
                        this.offset = destPlan.Offset - srcPlan.Offset;

                        if(bClone)
                        {

                        }
                        else
                        {
                                // The source contents are recorded now. Objects added to the
                                // source afterwards are not part of the merge.
                                FloorPlanRecord(srcPlan);
                        }
                }

                public override void Execute()
                {
                        if(bClone)
                        {

                        }
                        else
                        {
                                FloorPlan src = ObjectManager.Instance.FindObject<FloorPlan>(srcId);
                                FloorPlan dest = ObjectManager.Instance.FindObject<FloorPlan>(destId);

                                MoveFloorPlan(src,dest, new Vector3(0, offset, 0));
                        }
                }

                public override void UnExecute()
                {
                       if(bClone)
                        {

                        }
                        else
                        {
                                // The roles swap on undo. The former destination becomes the
                                // source, and the recorded objects return to the original plan.
                                FloorPlan src = ObjectManager.Instance.FindObject<FloorPlan>(destId);
                                FloorPlan dest = ObjectManager.Instance.FindObject<FloorPlan>(srcId);

                                MoveFloorPlan(src, dest, new Vector3(0, -offset, 0));

                        }
                }



                /// <summary>
                /// For each recorded object, this adds the offset to its position and sets its
                /// ParentObject to destPlan. Except for groups and placements, it also removes the
                /// object from the matching list on srcPlan. Only after all objects have moved are
                /// the corners and walls rebuilt, the waypoint edges reset, and each plan shown or
                /// hidden according to FloorPlan.current.
                /// </summary>
                void MoveFloorPlan(FloorPlan srcPlan,FloorPlan destPlan,Vector3 offset)
                {
                        for (int i = 0; i < _groupList.Count; i++)
                        {
                                PlacementGroup PLG = ObjectManager.Instance.FindObject<PlacementGroup>(_groupList[i].id);
                                PLG.transform.position += offset;
                                PLG.ParentObject = destPlan;
                        }

                        for (int i = 0; i < _placeList.Count; i++)
                        {
                                Placement PLM = ObjectManager.Instance.FindObject<Placement>(_placeList[i].id);
                                PLM.transform.position += offset;
                                PLM.ParentObject = destPlan;
                        }

                        // Doors or windows, and corners, are shifted through their Position
                        // property; most other kinds are shifted through their transform.
                        for (int i = 0; i < _doorOrWinList.Count; i++)
                        {
                                DoorOrWindow DW = ObjectManager.Instance.FindObject<DoorOrWindow>(_doorOrWinList[i].id);
                                DW.Position += offset;
                                DW.ParentObject = destPlan;
                                srcPlan.doorOrWindowList.Remove(DW);
                        }

                        for (int i = 0; i < _cornerList.Count; i++)
                        {
                                WallCorner WC = ObjectManager.Instance.FindObject<WallCorner>(_cornerList[i].id);
                                WC.Position += offset;
                                WC.ParentObject = destPlan;
                                srcPlan.cornerList.Remove(WC);
                        }

                        // Walls get no offset of their own. Here they are only re-parented; they
                        // are rebuilt further down, after their corners have moved.
                        for (int i = 0; i < _wallList.Count; i++)
                        {
                                Wall WL = ObjectManager.Instance.FindObject<Wall>(_wallList[i].id);

                                WL.ParentObject = destPlan;
                                srcPlan.wallList.Remove(WL);
                        }

                        for (int i = 0; i < _roomList.Count; i++)
                        {
                                Room RM = ObjectManager.Instance.FindObject<Room>(_roomList[i].id);

                                RM.transform.position += offset;
                                RM.ParentObject = destPlan;

                                // The roof, ceiling and hung ceiling follow the parent's kind.
                                // Leaving a plan whose parent is the world turns them on, and
                                // joining such a plan turns them off. Both checks run in this
                                // order, so a move between two world-parented plans leaves them
                                // off.
                                if(srcPlan.ParentObject.ClsID == ObjectFactory.CLSID_WORLD)
                                {
                                        RM.GetRoof().StateShow = true;
                                        RM.GetCeiling().StateShow = true;
                                        RM.GetHungCeiling().StateShow = true;

                                }

                                if(destPlan.ParentObject.ClsID == ObjectFactory.CLSID_WORLD)
                                {
                                        RM.GetRoof().StateShow = false;
                                        RM.GetCeiling().StateShow = false;
                                        RM.GetHungCeiling().StateShow = false;

                                }

                                srcPlan.roomList.Remove(RM);

                        }
                        
                        for (int i = 0; i < _routeList.Count; i++)
                        {
                                Route RT = ObjectManager.Instance.FindObject<Route>(_routeList[i].id);
                                RT.transform.position += offset;
                                RT.ParentObject = destPlan;

                                srcPlan.routeList.Remove(RT);
                        }

                        for (int i = 0; i < _pipeLineList.Count; i++)
                        {
                                PipeLine WL = ObjectManager.Instance.FindObject<PipeLine>(_pipeLineList[i].id);

                                WL.transform.position += offset;
                                WL.ParentObject = destPlan;
                                srcPlan.pipeLineList.Remove(WL);
                        }

                        for (int i = 0; i < _leakWaterLineList.Count; i++)
                        {
                                LeakWaterLine WL = ObjectManager.Instance.FindObject<LeakWaterLine>(_leakWaterLineList[i].id);

                                WL.transform.position += offset;
                                WL.ParentObject = destPlan;
                                srcPlan.leakWaterLineList.Remove(WL);
                        }

                        for (int i = 0; i < _lineList.Count; i++)
                        {
                                Line WL = ObjectManager.Instance.FindObject<Line>(_lineList[i].id);

                                WL.transform.position += offset;
                                WL.ParentObject = destPlan;
                                srcPlan.lineList.Remove(WL);
                        }

                        for (int i = 0; i < _text3DList.Count; i++)
                        {
                                Text3D TX = ObjectManager.Instance.FindObject<Text3D>(_text3DList[i].id);

                                TX.transform.position += offset;
                                TX.ParentObject = destPlan;
                                srcPlan.text3DList.Remove(TX);
                        }

                        for (int i = 0; i < _wayPointList.Count; i++)
                        {
                                WayPoint WL = ObjectManager.Instance.FindObject<WayPoint>(_wayPointList[i].id);

                                WL.transform.position += offset;
                                WL.ParentObject = destPlan;
                                srcPlan.wayPointList.Remove(WL);
                        }


                        // This second pass runs only after every corner and wall has its new
                        // position and parent, so each Build sees the state after the move.
                        for (int i = 0; i < _cornerList.Count; i++)
                        {
                                WallCorner WC = ObjectManager.Instance.FindObject<WallCorner>(_cornerList[i].id);
                              
                                WC.Build();
                        }

                        for (int i = 0; i < _wallList.Count; i++)
                        {
                                Wall WL = ObjectManager.Instance.FindObject<Wall>(_wallList[i].id);
                             
                                WL.Build();
                  
                        }

                       
                        // The waypoints redraw their edges only once all of them have been moved
                        // and re-parented.
                        for (int i = 0; i < _wayPointList.Count; i++)
                        {

                                WayPoint WL = ObjectManager.Instance.FindObject<WayPoint>(_wayPointList[i].id);
                                WL.ResetEdgeRender(1);

                        }

                        // After the move, only the plan that is FloorPlan.current stays visible;
                        // the other plan is hidden.
                        srcPlan.Show(FloorPlan.current == srcPlan);
                        destPlan.Show(FloorPlan.current == destPlan);

                        Util.AddFloorPlanCandidate(FloorPlan.current);

                }



                /// <summary>
                /// Appends to the lists rather than replacing them, so a second call would record
                /// each object twice. The constructor calls it once, before any move.
                /// </summary>
                public void FloorPlanRecord(FloorPlan pl)
                {
                        for (int i = 0; i < pl.groupList.Count; i++)
                                _groupList.Add(new ID_Pos(pl.groupList[i].ID, pl.groupList[i].transform.position));
                        for (int i = 0; i < pl.placementList.Count; i++)
                                _placeList.Add(new ID_Pos(pl.placementList[i].ID, pl.placementList[i].transform.position));

                        for (int i = 0; i < pl.doorOrWindowList.Count; i++)
                                _doorOrWinList.Add(new ID_Pos(pl.doorOrWindowList[i].ID, pl.doorOrWindowList[i].transform.position));

                        for (int i = 0; i < pl.cornerList.Count; i++)
                                _cornerList.Add(new ID_Pos(pl.cornerList[i].ID, pl.cornerList[i].transform.position));

                        for (int i = 0; i < pl.wallList.Count; i++)
                                _wallList.Add(new ID_Pos(pl.wallList[i].ID, pl.wallList[i].transform.position));

                        for (int i = 0; i < pl.roomList.Count; i++)
                                _roomList.Add(new ID_Pos(pl.roomList[i].ID, pl.roomList[i].transform.position));
                        for (int i = 0; i < pl.routeList.Count; i++)
                                _routeList.Add(new ID_Pos(pl.routeList[i].ID, pl.routeList[i].transform.position));

                        for (int i = 0; i < pl.pipeLineList.Count; i++)
                                _pipeLineList.Add(new ID_Pos(pl.pipeLineList[i].ID, pl.pipeLineList[i].transform.position));
                        for (int i = 0; i < pl.leakWaterLineList.Count; i++)
                                _leakWaterLineList.Add(new ID_Pos(pl.leakWaterLineList[i].ID, pl.leakWaterLineList[i].transform.position)); for (int i = 0; i < pl.lineList.Count; i++)
                                _lineList.Add(new ID_Pos(pl.lineList[i].ID, pl.lineList[i].transform.position));
                        for (int i = 0; i < pl.text3DList.Count; i++)
                                _text3DList.Add(new ID_Pos(pl.text3DList[i].ID, pl.text3DList[i].transform.position));
                        for (int i = 0; i < pl.wayPointList.Count; i++)
                                _wayPointList.Add(new ID_Pos(pl.wayPointList[i].ID, pl.wayPointList[i].transform.position));
                }


                public void CloneFloorPlanMemento(FloorPlan pl)
                {

                }
        }

}
