/*
 * Handles input while a wall is selected: it shows the wall's move icons, enlarges the icon under
 * the cursor, and on a press over an icon switches to NewMoveWallByIconState, passing the icon's
 * name. Its static UpdatePickPos finds the icon under the cursor and a point at floor height, and
 * runs on enable and on every frame. If the first selected object is not a Wall, OnEnable returns
 * to SelectState at once.
 */
using System;
using UnityEngine;

namespace GallaTo
{
  using Dranonor;

  public class SelectMoveWallIconState : MonoBehaviour
  {		  
    Dranonor.PickedInfo pickedInfo;
    Vector3 pickedPos;
    GameObject pickedObj;
    Vector3 pickedOrgPos;

    GameObject lastPickedObj;
    Vector3 oldScale;
    GameObject pressedObj;

    Wall selectedWall;

    string iconTag = "MoveWallIcon";

    void OnEnable ()
    {      
      // Fills pickedInfo before the first Update runs.
      UpdatePickPos(FloorPlan.current as FloorPlan, out pickedInfo);

      Selector.Instance.enabled = true;

      Wall.ShowIcons(true);

      if (Selector.Instance.SelectedList.Count > 0) {        
        selectedWall = Selector.Instance.SelectedList [0] as Wall;
        // A selection that is not a Wall sends the state back and returns before events are
        // registered.
        if(selectedWall == null)
        {
          StateManager.Instance.ChangeState("SelectState");
          ToolBoxPanel.Instance.ChangePreSelectButtonState();
          return;
        }
        Wall.UpdateIconsPos(selectedWall);
      }
      StateUtil.InitRegisterEvent();
      ToolBoxPanel.Instance.RecordLastSelectButtonState ();
    }

    void OnDisable ()
    {
      Wall.ShowIcons(false);
      selectedWall = null;
      StateUtil.ClearRegisterEvent();
      Wall.ResetIconsScale ();
    }

    void ResetLastPickedIcon()
    {
      if (lastPickedObj != null) {        
        // Shrinks to oldScale, the OrgScale stored when this icon was enlarged.
        iTween.ScaleTo (lastPickedObj, oldScale, 0.2f);
        lastPickedObj = null;
      }
    }

    void ProcessPickedIcon(GameObject obj)
    {
      if (obj != null && obj.CompareTag ("MoveWallIcon")) {
        if (lastPickedObj != null) {          
          if (!obj.Equals (lastPickedObj)) {
            oldScale = Wall.OrgScale;
            iTween.ScaleTo (obj, oldScale * 1.5f, 0.2f);
            ResetLastPickedIcon ();
            lastPickedObj = obj;
          }
        } else {
          oldScale = Wall.OrgScale;
          iTween.ScaleTo (obj, oldScale * 1.5f, 0.2f);
          lastPickedObj = obj;
        }
      } else {
        ResetLastPickedIcon ();
      }
    }

    /// <summary>
    /// Among all ray hits, the last one whose parent is tagged MoveWallIcon supplies the picked
    /// object and point, because each later match overwrites the earlier one.
    /// </summary>
    public static void UpdatePickPos(FloorPlan floorPlan, out Dranonor.PickedInfo pickedInfo) {
      Vector3 mousePos = Input.mousePosition;
      mousePos.z = 0;
      Ray ray = Global.mainCamera.ScreenPointToRay(mousePos);

      Dranonor.PickedInfo targetPickedInfo = new Dranonor.PickedInfo();

      foreach (RaycastHit hit in Physics.RaycastAll(ray, Mathf.Infinity)) {
        if (hit.transform.parent != null && hit.transform.parent.CompareTag("MoveWallIcon")) {
          targetPickedInfo.PickedPos = hit.point;
          targetPickedInfo.PickedGameObj = hit.transform.parent.gameObject;
        }
      }

      // Horizontal plane through the given floor plan's position.
      Plane plane = new Plane(Vector3.up, floorPlan.transform.position);
      float enter = 0.0f;

      // When the result's PickedObj is set, the ray is cast again straight down from 10 units
      // above the hit; a hit at (2, 0.5, 3) over a floor at y 0 gives enter 10.5 and the point (2,
      // 0, 3).
      if(targetPickedInfo.PickedObj != null)
      {
        ray = new Ray(targetPickedInfo.PickedPos + new Vector3(0, 10, 0), Vector3.down);
      }

      plane.Raycast(ray, out enter);
      // If the ray misses the plane or meets it behind its origin, PickedPos keeps the icon hit
      // point or its default, and PickedOrgPos stays unset.
      if( enter > 0)
      {
        targetPickedInfo.PickedPos = ray.GetPoint(enter);
        targetPickedInfo.PickedOrgPos = targetPickedInfo.PickedPos;
      }

      // y is then set to the current floor plan's height, which can differ from the floorPlan
      // argument.
      targetPickedInfo.PickedPos.y = FloorPlan.current.transform.position.y;

      pickedInfo = targetPickedInfo;

      return;

    }

    void Update()
    {
      Wall.UpdateIconsScale();

      // If the selected wall is lost, the state returns to the previous one.
      if (selectedWall == null) {
        StateManager.Instance.ChangePrevState ();
      }

      UpdatePickPos(FloorPlan.current as FloorPlan, out pickedInfo);
      pickedPos = pickedInfo.PickedPos;
      pickedOrgPos = pickedInfo.PickedOrgPos;
      pickedObj = pickedInfo.PickedGameObj;

      bool isOverAnyGUI = GUIManager.Instance.IsMouseOverAny();

      if (!isOverAnyGUI) {
        ProcessPickedIcon (pickedObj);

        // for move
        if (Input.GetMouseButtonDown (0) && pickedObj != null && pickedObj.CompareTag (iconTag)) {
          pressedObj = pickedObj;
          // The icon's name is passed on as the next state's parameter.
          StateManager.Instance.ChangeState ("NewMoveWallByIconState", pickedObj.name);
        }

        if (Input.GetMouseButton (0)) {
        }
       
        // 如果没有选择wall，则切换到选择状态
        if (Input.GetMouseButtonUp (0)) {
          pressedObj = null;
          // Releasing the button anywhere but on an icon clears the selection and restores the
          // toolbox button.
          if(pickedObj == null || !pickedObj.CompareTag(iconTag))
          {
            Selector.Instance.ClearSelection();
            ToolBoxPanel.Instance.ChangePreSelectButtonState();
          }
        }
      } else {
        PuttingCursor.Instance.Show(false);
      }

    }
  }
}
