/*
 * Handles input while one wall corner is selected: in 2D view it shows the corner's move icons,
 * enlarges the icon under the cursor, and switches to NewMoveCornerByIconState when an icon is
 * pressed. OnEnable takes the first selected object's corner, hides its picking and subscribes to
 * the 3D toggle, and OnDisable reverses each of these steps, so the two must stay paired.
 */
using System;
using UnityEngine;

namespace GallaTo
{
  using Dranonor;

  public class SelectMoveCornerIconState : MonoBehaviour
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

    void OnEnable ()
    {      
      Selector.Instance.enabled = true;

      if (Selector.Instance.SelectedList.Count > 0) {        
        // Picking stays off for this corner while the state runs and is turned back on in
        // OnDisable.
        selectedCorner = Selector.Instance.SelectedList [0].GetComponent<WallCorner> ();
        selectedCorner.PickEnabled = false;
        // Icons are shown only in 2D; in 3D they stay hidden until the toggle changes.
        if (Switch3DPanel.Instance.Toggle3D) {
          WallCorner.ShowMoveIcon (false);
        } else {
          WallCorner.ShowMoveIcon (true);
          WallCorner.UpdateMoveIconPos(selectedCorner);
        }
      }

      // Removed again in OnDisable, so a disabled state does not react to later toggles.
      Switch3DPanel.Instance.OnChanged += Change3DDelegate;

      StateUtil.InitRegisterEvent();
      ToolBoxPanel.Instance.RecordLastSelectButtonState ();
    }

    void OnDisable ()
    {
      StateUtil.ClearRegisterEvent();
      WallCorner.ShowMoveIcon (false);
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

    /// <summary>
    /// Shrinks the previously enlarged icon back to OrgScale over 0.2 seconds.
    /// </summary>
    void ResetLastPickedIcon()
    {
      if (lastPickedObj != null) {
        iTween.ScaleTo (lastPickedObj, WallCorner.OrgScale, 0.2f);
        lastPickedObj = null;
      }
    }

    /// <summary>
    /// Keeps at most one icon enlarged: a new icon grows to 1.5 times OrgScale, so (1,1,1) becomes
    /// (1.5,1.5,1.5), and the old icon shrinks; hovering the same icon changes nothing, and
    /// anything that is not an icon resets the enlarged one.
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

      // With no corner selected, the toolbox button state is restored on every frame.
      if (selectedCorner == null) {
        ToolBoxPanel.Instance.ChangePreSelectButtonState();
      }

      StateUtil.UpdatePickPos(FloorPlan.current, out pickedInfo);
      pickedPos = pickedInfo.PickedPos;
      pickedOrgPos = pickedInfo.PickedOrgPos;
      pickedObj = pickedInfo.PickedGameObj;


      // While the cursor is over any GUI, hovering and clicks are ignored and only the cursor is
      // hidden.
      bool isOverAnyGUI = GUIManager.Instance.IsMouseOverAny();

      if (!isOverAnyGUI) {
        ProcessPickedIcon (pickedObj);

        // for move
        if (Input.GetMouseButtonDown (0) && pickedObj != null && pickedObj.CompareTag (iconTag)) {
          pressedObj = pickedObj;
          StateManager.Instance.ChangeState ("NewMoveCornerByIconState");
        }

        if (Input.GetMouseButton (0)) {
          
        }

        // Releasing the button anywhere but on an icon returns the toolbox to its previous button.
        if (Input.GetMouseButtonUp (0)) {
          pressedObj = null;
          if(pickedObj == null || !pickedObj.CompareTag(iconTag))
          {
            ToolBoxPanel.Instance.ChangePreSelectButtonState();
          }
        }
      } else {
        PuttingCursor.Instance.Show(false);
      }

    }
  }
}
