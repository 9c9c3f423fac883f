/*
 * Handles input while several wall corners are selected. One active corner carries the move icons,
 * which are shown in 2D only. Hovering another selected corner makes it the active corner, and
 * dragging with the left button switches to NewMoveMultiCornerByIconState with the active corner
 * as parameter. The active corner starts as the state parameter, and the corner list is copied
 * from the selector's selection on enable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace GallaTo
{
  using Dranonor;

  public class SelectMoveMultiCornerIconState : MonoBehaviour
  {		  
    OrbitCamera orbit;
    Dranonor.PickedInfo pickedInfo;
    Vector3 pickedPos;
    GameObject pickedObj;
    Vector3 pickedOrgPos;

    GameObject lastPickedObj;
    Vector3 oldScale,newScale;
    GameObject pressedObj;

    WallCorner selectedCorner;

    string iconTag = "MoveCornerIcon";
    /// <summary>
    /// OnEnable only appends to this list, so OnDisable clears it.
    /// </summary>
    List<WallCorner> selectedCornerList = new List<WallCorner>();

    void OnEnable ()
    {      
      Selector.Instance.enabled = true;

      // The corner passed as state parameter becomes active; a parameter that is not a WallCorner
      // gives null.
      WallCorner oldWallCorner = StateManager.Instance.Param as WallCorner;
      selectedCorner = oldWallCorner;

      for (int i = 0; i < Selector.Instance.SelectedList.Count; i++) {
        // An entry that is not a WallCorner is added as null through the as cast.
        selectedCornerList.Add(Selector.Instance.SelectedList[i] as WallCorner);
      }

      if (Switch3DPanel.Instance.Toggle3D) {
        WallCorner.ShowMoveIcon(false);
      } else {
        WallCorner.ShowMoveIcon(true);
        WallCorner.UpdateMoveIconPos(selectedCorner);
      }

      Switch3DPanel.Instance.OnChanged += Change3DDelegate;
    }

    void OnDisable ()
    {
      selectedCornerList.Clear();

      WallCorner.ShowMoveIcon (false);
      // On exit, picking is turned back on for whichever corner was active last.
      if (selectedCorner != null) {
        selectedCorner.PickEnabled = true;
        selectedCorner = null;
      }

      Switch3DPanel.Instance.OnChanged -= Change3DDelegate;
      WallCorner.ResetIconScale ();
    }

    void Change3DDelegate(bool flag)
    {
      if (flag) {
        WallCorner.ShowMoveIcon (false);
      } else {
        WallCorner.ShowMoveIcon (true);
        WallCorner.UpdateMoveIconPos(selectedCorner);
      }
    }

    void ResetLastPickedIcon()
    {
      if (lastPickedObj != null) {
        iTween.ScaleTo (lastPickedObj, WallCorner.OrgScale, 0.2f);
        lastPickedObj = null;
      }
    }

    /// <summary>
    /// Only one icon stays at 1.5 times OrgScale; the previous one shrinks back over 0.2 seconds,
    /// and pointing at anything other than an icon shrinks it too.
    /// </summary>
    void ProcessPickedIcon(GameObject obj)
    {
      if (obj != null && obj.CompareTag (iconTag)) {
        if (lastPickedObj != null) {          
          if (!obj.Equals (lastPickedObj)) {
            oldScale = WallCorner.OrgScale;
            iTween.ScaleTo (obj, oldScale * 1.5f, 0.2f);
            ResetLastPickedIcon ();
            lastPickedObj = obj;
          }
        } else {
          oldScale = WallCorner.OrgScale;
          iTween.ScaleTo (obj, oldScale * 1.5f, 0.2f);
          lastPickedObj = obj;
        }
      } else {
        ResetLastPickedIcon ();
      }
    }

    void Update()
    {
      WallCorner.UpdateIconsScale();

      StateUtil.UpdatePickPos (FloorPlan.current , out pickedInfo);
      pickedPos = pickedInfo.PickedPos;
      pickedOrgPos = pickedInfo.PickedOrgPos;
      pickedObj = pickedInfo.PickedGameObj;

      float pickedX = Input.GetAxis("Mouse X");
      float pickedY = Input.GetAxis("Mouse Y");

      // True when the mouse moved on either axis this frame.
      bool isMouseMove = (! pickedX.Equals(0.0f) || ! pickedY.Equals(0.0f)) ? true : false;

      bool isOverAnyGUI = GUIManager.Instance.IsMouseOverAny();

      if (!isOverAnyGUI) {
        ProcessPickedIcon (pickedObj);
        if (pickedObj != null) {
          WallCorner corner = pickedObj.GetComponent<WallCorner>();
          // Only corners in the copied selection can become active; hovering one moves the icons
          // onto it.
          if(corner != null
            && selectedCornerList.Contains(corner))
          {
            selectedCorner = corner;
            WallCorner.UpdateMoveIconPos(selectedCorner);            
            ProcessPickedIcon(pickedObj);
          }
        }

        // for move
        if (Input.GetMouseButtonDown (0) && pickedObj != null && pickedObj.CompareTag (iconTag)) {
          pressedObj = pickedObj;
        }


        // Holding the button while the mouse moves starts the move, wherever the press began.
        if(Input.GetMouseButton(0) && isMouseMove)
        {
          StateManager.Instance.ChangeState ("NewMoveMultiCornerByIconState", selectedCorner);
        }
       
        // 如果没有选择corner，则切换到选择状态

        if (Input.GetMouseButtonUp (0)) {
          pressedObj = null;
          // Releasing the button anywhere but on an icon leaves for SelectState.
          if(pickedObj == null || !pickedObj.CompareTag(iconTag))
          {
            StateManager.Instance.ChangeState("SelectState");
          }
        }
      } else {
        // Over the GUI, only the cursor is hidden.
        PuttingCursor.Instance.Show(false);
      }

    }
  }
}
