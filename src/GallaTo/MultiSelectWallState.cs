/*
 * Lets the user pick several walls and then shows the rooms generated from them. OnEnable points
 * `selectedWalls` at the manager's `SelectedWalls` list, fills it from the Selector's current
 * selection, turns the Selector off and raises the `GenerateSelectedWallRooms` setting. Each
 * frame, a Ctrl+left-click on a wall toggles that wall in the shared list, and a short left click
 * off the GUI that lands on no wall returns to SelectState. Rooms handed in through
 * `ReceiveGenerateRooms` are built and kept in `newRooms` until a wall click or OnDisable drops
 * them.
 */
using UnityEngine;
using System.Collections.Generic;
using Dranonor;

namespace GallaTo
{
    public class MultiSelectWallState : MonoBehaviour
    {
        /// <summary>
        /// Rooms from the last `ReceiveGenerateRooms` call, kept so they can be deselected and
        /// dropped later.
        /// </summary>
        private List<Room> newRooms = new List<Room>();
        /// <summary>
        /// Same list object as `GenerateRoomManager.Instance.SelectedWalls` once OnEnable runs, so
        /// adds and removes here change the manager's list.
        /// </summary>
        private List<Wall> selectedWalls;
        private PickedInfo mPickedInfo;
        private bool ctrlPressed = false;
        private bool cancelMultiSelectWalls = false;
        private bool leftClickCancel = false;
        /// <summary>
        /// Screen position at the left-button press, compared on release to tell a click from a
        /// drag.
        /// </summary>
        private Vector3 mouseDownPos = Vector3.zero;

        void Awake()
        {

        }

        void OnEnable()
        {
            newRooms.Clear();
            // The list is cleared before it is aliased and refilled, so walls from an earlier
            // session do not carry over.
            GenerateRoomManager.Instance.SelectedWalls.Clear();
            selectedWalls = GenerateRoomManager.Instance.SelectedWalls;

            // Disabling the Selector stops its Update while this state handles clicks; OnDisable
            // turns it back on.
            Selector.Instance.enabled = false;
            for (int i = 0; i < Selector.Instance.SelectedList.Count; i++)
            {
                selectedWalls.Add(Selector.Instance.SelectedList[i] as Wall);
            }
            SettingManager.Instance.GenerateSelectedWallRooms = true;
            StateUtil.InitRegisterEvent();
            PromptPanel.Instance.ShowInfo(Language.get(PromptPanelMesg.SelectMultiWalls));
        }

        void OnDisable()
        {
            Selector.Instance.enabled = true;
            SettingManager.Instance.GenerateSelectedWallRooms = false;
            // Walls are deselected before Clear, since nothing reaches them once the list is
            // emptied.
            for (int i = 0; i < selectedWalls.Count; i++)
            {
                selectedWalls[i].OnDeselect();
            }
            selectedWalls.Clear();
            StateUtil.ClearRegisterEvent();
            for (int i = 0; i < newRooms.Count; i++)
            {
                newRooms[i].OnDeselect();
            }
            ClearNewRoomsState();
            PromptPanel.Instance.HidePanel();
            Selector.Instance.ClearSelection();
        }

        void Update()
        {
            if (StateUtil.CheckReturnSelectState())
                return;

            if (Input.GetMouseButtonDown(0))
                mouseDownPos = Input.mousePosition;
            // Both flags are reset every frame, so leaving the state needs both conditions in the
            // same frame.
            cancelMultiSelectWalls = false;
            leftClickCancel = false;
            // The release must be off the GUI and within 5 pixels of the press. A press at
            // (100,100) and release at (103,103) is about 4.24 pixels and counts, while a release
            // at (110,100) does not.
            if (Input.GetMouseButtonUp(0) && !(GUIManager.Instance.IsMouseOverAny()) && Vector3.Distance(mouseDownPos, Input.mousePosition) < 5)
                leftClickCancel = true;
            
            // 获取拾取目标
            StateUtil.UpdatePickPos(FloorPlan.current, out mPickedInfo);
            
            // Either Control key turns a wall click into a toggle; without it, a wall click only
            // drops the generated rooms.
            bool ctrlPressed = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);

            if (Input.GetMouseButtonUp(0))
            {
                if (mPickedInfo.PickedObj != null)
                {
                    if (mPickedInfo.PickedObj is Wall)
                    {
                        // 点到墙上，清除已生成的房间
                        if (!GUIManager.Instance.IsMouseOverAny())
                        {    
                            // Deselects and drops the generated rooms and restores the
                            // multi-select prompt.
                            ClearNewRoomsState();
                        }
                        
                        if (ctrlPressed)
                        {
                            Wall wall = mPickedInfo.PickedObj as Wall;
                            // Toggle: a wall already in the list is deselected and removed,
                            // otherwise selected and added, so this path keeps each wall in the
                            // list at most once.
                            if (selectedWalls.Contains(wall))
                            {
                                wall.OnDeselect();
                                selectedWalls.Remove(wall);
                            }
                            else
                            {
                                wall.OnSelect();
                                selectedWalls.Add(wall);
                            }
                        }
                    }
                    else
                    {
                        // 点到墙外：点到房间或者空地
                        cancelMultiSelectWalls = true;
                    }
                }
                else
                {
                    // 点到空地
                    cancelMultiSelectWalls = true;
                }
            }

 
            // A drag that ends on empty ground does not leave the state, because `leftClickCancel`
            // stays false.
            if (cancelMultiSelectWalls && leftClickCancel)
            {
                PuttingCursor.Instance.Show(false);
                StateManager.Instance.ChangeState("SelectState");
                return;
            }
        }
        
        // 主界面生成房间，才会走到这里
        public void ReceiveGenerateRooms(List<Room> rooms)
        {
            // Only `OnDeselect` is called on the walls; they stay in `selectedWalls`.
            for (int i = 0; i < selectedWalls.Count; i++)
            {
                selectedWalls[i].OnDeselect();
            }
            newRooms.Clear();

            //保存提示信息
            if (rooms.Count == 0)
            {
                PromptPanel.Instance.ShowInfo(Language.get(PromptPanelMesg.NoRoomGenerated));
            }
            else
            {
                for (int i = 0; i < rooms.Count; i++)
                { 
                    Room room = rooms[i];
                    newRooms.Add(room);
                    // Each room's floor height is set to 1 before `Build`, then the room is
                    // selected.
                    room.GetFloor().Height = 1f;
                    room.Build();
                    room.OnSelect();
                }
            }
        }

        /// <summary>
        /// Deselects the generated rooms, empties `newRooms` and shows the multi-select prompt
        /// again.
        /// </summary>
        private void ClearNewRoomsState()
        {
            for (int i = 0; i < newRooms.Count; i++)
            {    
                newRooms[i].OnDeselect();                
            }
            newRooms.Clear();
            PromptPanel.Instance.ShowInfo(Language.get(PromptPanelMesg.SelectMultiWalls));
        }

        private void ChangeLastState()
        {
            PuttingCursor.Instance.Show(false);
            StateManager.Instance.ChangeState(typeof(SelectState).Name);
        }
    }
}
