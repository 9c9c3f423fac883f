/*
 * Draws a vertical column of image buttons at the right edge of the screen. The buttons switch the
 * orbit camera between a perspective 3D view and an orthographic top-down view, and frame the
 * camera on the selection or the current object. Depending on the editing mode, another button
 * either toggles the outdoor plan or expands and folds the current building's floors. Every view
 * switch goes through ChangeToggle, which sets up OrbitCamera and raises OnChanged. FitCamera
 * frames the camera and raises OnFocus. Update maps the Space and F keys to the same calls the
 * buttons make. OnDraw measures the height it used on each frame and recalculates the panel
 * rectangle whenever that height or the catalog panel's visibility changes.
 */
using UnityEngine;
using System.Collections.Generic;
using Beebyte.Obfuscator;

namespace Dranonor {
public class Switch3DPanel : GUIPanel {

    public delegate void Change3DDelegate(bool d);
    public delegate void FocusObjectDelegate(List<BaseObject> objList);

    /// <summary>
    /// Nine styles, indexed by role as their textures show: 0 and 1 are the view toggle, 2 is
    /// focus, 3 is the bottom box, 4 and 5 are display and hide, 6 and 7 are retract and deploy,
    /// and 8 is walk.
    /// </summary>
    GUIStyle[] buttons;
	
    public event Change3DDelegate OnChanged;
    public event FocusObjectDelegate OnFocus;
	
    /// <summary>
    /// Outside editing mode, this copies the current building's IsExpanded state on each draw.
    /// IsShowPrevPlan exposes it.
    /// </summary>
    private bool fShow;
    /// <summary>
    /// Records whether the catalog width was zero on the last draw, so a change in it triggers a
    /// new layout.
    /// </summary>
    private bool rightPanel;
    private bool toggle3D = true;
    /// <summary>
    /// Element 0 controls whether the walk button appears in non-editing mode.
    /// </summary>
    public bool[] ShowHideIcon = { true };
    public bool enableSpaceKey = true;
    public bool enableFitKey = true;
    /// <summary>
    /// Holds the wall length-text flag while it is turned off during a switch to 2D.
    /// </summary>
    private bool enableAllLengthText;

    public bool IsShowPrevPlan
    {
        get { return fShow; }
    }
	
    public bool Toggle3D
    {
        get { return toggle3D; }
        set {
            // ChangeToggle runs only when the value really changes, so setting the same value
            // fires no camera work and no OnChanged.
            if (toggle3D != value)
            {
                toggle3D = value;
                ChangeToggle();
            }
        }
    }

    public bool ForceChangeToggle3D
    {
        // Writes the field without calling ChangeToggle, so neither the camera nor OnChanged
        // listeners are updated.
        set { toggle3D = value; }
    }

    public static Switch3DPanel Instance
    {
        get;
        private set;
    }

    private string[] buttonNames;

    void Awake()
    {
        Instance = this;

        buttonNames = new string[] { 
            Language.get("看三维(空格键)"), 
            Language.get("看二维(空格键)"), 
            Language.get("聚焦物体(F)"), 
            Language.get("显示室外"), 
            Language.get("隐藏室外"),
            Language.get("楼层折叠"), 
            Language.get("楼层展开"),
            Language.get("行走")
        };
        // Each button style reuses its normal texture as its active texture, so a pressed button
        // shows no separate image. Style 3 is a plain box with only a normal texture.
        buttons = new GUIStyle[9];
		
        buttons[0] = new GUIStyle();
        buttons[0].normal.background = (Texture2D)Resources.Load("GUI/Switch3DPanel/btn_2d");
        buttons[0].hover.background = (Texture2D)Resources.Load("GUI/Switch3DPanel/btn_2d_on");
        buttons[0].active.background = buttons[0].normal.background;
        buttons[1] = new GUIStyle();
        buttons[1].normal.background = (Texture2D)Resources.Load("GUI/Switch3DPanel/btn_3d");
        buttons[1].hover.background = (Texture2D)Resources.Load("GUI/Switch3DPanel/btn_3d_on");
        buttons[1].active.background = buttons[1].normal.background;
		
        buttons[2] = new GUIStyle();
        buttons[2].normal.background = (Texture2D)Resources.Load("GUI/Switch3DPanel/btn_focus");
        buttons[2].hover.background = (Texture2D)Resources.Load("GUI/Switch3DPanel/btn_focus_on");
        buttons[2].active.background = buttons[2].normal.background;
		
        buttons[3] = new GUIStyle();
        buttons[3].normal.background = (Texture2D)Resources.Load("GUI/Switch3DPanel/img_rightbox_bottom");
		
        buttons[4] = new GUIStyle();
        buttons[4].normal.background = (Texture2D)Resources.Load("GUI/Switch3DPanel/btn_display");
        buttons[4].hover.background = (Texture2D)Resources.Load("GUI/Switch3DPanel/btn_display_on");
        buttons[4].active.background = buttons[4].normal.background;
        buttons[5] = new GUIStyle();
        buttons[5].normal.background = (Texture2D)Resources.Load("GUI/Switch3DPanel/btn_hide");
        buttons[5].hover.background = (Texture2D)Resources.Load("GUI/Switch3DPanel/btn_hide_on");
        buttons[5].active.background = buttons[5].normal.background;
		
        buttons[6] = new GUIStyle();
        buttons[6].normal.background = (Texture2D)Resources.Load("GUI/Switch3DPanel/btn_retract");
        buttons[6].hover.background = (Texture2D)Resources.Load("GUI/Switch3DPanel/btn_retract_on");
        buttons[6].active.background = buttons[6].normal.background;
        buttons[7] = new GUIStyle();
        buttons[7].normal.background = (Texture2D)Resources.Load("GUI/Switch3DPanel/btn_deploy");
        buttons[7].hover.background = (Texture2D)Resources.Load("GUI/Switch3DPanel/btn_deploy_on");
        buttons[7].active.background = buttons[7].normal.background;


        buttons[8] = new GUIStyle();
        buttons[8].normal.background = (Texture2D)Resources.Load("GUI/Switch3DPanel/btn_fps");
        buttons[8].hover.background = (Texture2D)Resources.Load("GUI/Switch3DPanel/btn_fps_on");
        buttons[8].active.background = buttons[8].normal.background;


        // Width comes from the bottom box texture. The starting height assumes three button rows
        // plus the box; for example, 40-pixel buttons and a 20-pixel box give 140. OnDraw later
        // replaces this with the height it actually draws.
        panelWidth = buttons[3].normal.background.width;
        panelHeight = buttons[0].normal.background.height * 3 + buttons[3].normal.background.height;
    }

    void Start()
    {
	
    }

    public override void CalculateRect()
    {
        int x = 0, y = 0;
        // When the main panel has a height, the strip starts 5 pixels above that panel's bottom
        // edge, so the two overlap slightly.
        int topheight = BaseApp.Instance.GetMainPanelHeight();

        if (topheight != 0)
        {
            y = topheight - 5;
        }

        if (!BaseApp.Instance.IsEditing)
        {
            x = (int)BaseApp.Instance.GetCatalogPanelWidth();
        }
        else
        {
            x = (int)BaseApp.Instance.GetCatalogPanelWidth();
        }

        // Places the strip against the catalog panel. For example, 1920 - 300 - 60 = 1560, and
        // panelX and panelY are then added as offsets.
        x = Screen.width - x  - panelWidth;

        rcPanel = new Rect(panelX + x,panelY + y , panelWidth, panelHeight);
    }

    public override void OnDraw()
    {
        // The tooltip names the mode a click would switch to.
        string toggleStr = toggle3D ? Language.get(buttonNames[1]) : Language.get(buttonNames[0]);
        // The value is captured before the button so that ChangeToggle runs once after a click.
        // The click writes the field directly and so bypasses the Toggle3D setter.
        bool oToggle = toggle3D;
        int x = 0, y = 0;

        if (GUI.Button(new UnityEngine.Rect(x, y, buttons[0].normal.background.width, buttons[0].normal.background.height), new GUIContent(string.Empty, toggleStr), toggle3D ? buttons[0] : buttons[1]))
        {
            toggle3D = !toggle3D;
        }
        if (toggle3D != oToggle)
            ChangeToggle();
        y += buttons[0].normal.background.height;
        if (GUI.Button(new UnityEngine.Rect(x, y, buttons[2].normal.background.width, buttons[2].normal.background.height), new GUIContent(string.Empty, Language.get(buttonNames[2])), buttons[2]))
        {
            FitCamera();
        }
        y += buttons[2].normal.background.height;

        //FPS 漫游
        if (BaseApp.Instance.IsEditing == false && ShowHideIcon[0] == true)
        {
            if (GUI.Button(new UnityEngine.Rect(x, y, buttons[8].normal.background.width, buttons[8].normal.background.height), new GUIContent(string.Empty, buttonNames[7]), buttons[8]))
            {
                StateManager.Instance.ChangeState("FPSPutState");
            }
            y += buttons[2].normal.background.height;
        }

        // The mode buttons are drawn only while a level object is current.
        if (LevelManager.Instance && LevelManager.Instance.CurBaseObj)
        {

            if (BaseApp.Instance.IsEditing)
            {
                if (LevelManager.Instance.CurBaseObj.ClsID == ObjectFactory.CLSID_FLOORPLAN || LevelManager.Instance.CurBaseObj.ClsID == ObjectFactory.CLSID_BUILDING)
                {
                    if (GUI.Button(new UnityEngine.Rect(x, y, buttons[4].normal.background.width, buttons[4].normal.background.height), new GUIContent(string.Empty, Language.get(World.current.plan.IsShown ? buttonNames[3] : buttonNames[4])), World.current.plan.IsShown ? buttons[4] : buttons[5]))
                    {
                        // Flips the outdoor plan, then sets every building except the current one
                        // to the opposite state. So when the plan becomes visible, the other
                        // buildings are hidden, and the reverse also holds; the current building
                        // is left as it is.
                        World.current.plan.Show(!World.current.plan.IsShown);
                        for (int i = 0; i < World.current.buildingList.Count; i++)
                        {
                            Building b = World.current.buildingList[i];
                            if (b != Building.current)
                            {
                                b.Show(!World.current.plan.IsShown);
                            }
                        }
                    }
                    y += buttons[4].normal.background.height;
                }
            }
            else
            {
                Building curBuilding = Building.current;
                // The local flag is resynced from the building's real state before drawing, so the
                // icon stays correct after expansion is changed elsewhere.
                if (Building.current != null && fShow != curBuilding.IsExpanded)
                {
                    fShow = curBuilding.IsExpanded;
                }
                if (LevelManager.Instance.CurBaseObj.ClsID == ObjectFactory.CLSID_BUILDING)
                {
                    if (GUI.Button(new UnityEngine.Rect(x, y, buttons[6].normal.background.width, buttons[6].normal.background.height), new GUIContent(string.Empty, Language.get(fShow ? buttonNames[5] : buttonNames[6])), fShow ? buttons[6] : buttons[7]))
                    {
                        // The new state is taken from the building's IsExpanded rather than from
                        // fShow. Going through the Toggle3D property forces the 3D view and runs
                        // ChangeToggle before the floors move.
                        fShow = !curBuilding.IsExpanded;

                        if (!Toggle3D)
                        {
                            Toggle3D = true;
                        }

                        if (fShow)
                        {
                            curBuilding.ExpandPlans();
                        }
                        else
                        {
                            curBuilding.FoldingPlans();
                        }
                    }

                    y += buttons[6].normal.background.height;
                }
            }
        }

        // The bottom box is drawn last, so afterwards y equals the total height used.
        GUI.Box(new UnityEngine.Rect(x, y, buttons[3].normal.background.width, buttons[3].normal.background.height), string.Empty, buttons[3]);
        y += buttons[3].normal.background.height;

        // This is true when the catalog panel has zero width.
        bool rop = BaseApp.Instance.GetCatalogPanelWidth() == 0 ? true : false;

        // The rectangle is recalculated only when the drawn height or the catalog state changes,
        // not on every frame.
        if (this.panelHeight != y)
        {
            this.panelHeight = y;
            CalculateRect();
        }

        if (rop != rightPanel)
        {
            rightPanel = rop;
            CalculateRect();
        }

        // The hovered button's tooltip is passed to the shared tooltip panel.
        TooltipPanel.Instance.ToolTip = GUI.tooltip.ToString();

    }

    public void FitCamera()
    {
        FitCamera(2.5f);
    }

    /// <summary>
    /// Resets the orbit radius to 10 and then frames the camera. In 3D, a single selected Placement
    /// with stored camera info flies from CamInfo[0] to CamInfo[1], both converted from the
    /// placement's local space to world space. Anything else fits its object or the selection
    /// bounds from the direction (-0.6, 1.2, -0.8). In 2D, the view comes from above. A larger
    /// punch value moves the camera further out.
    /// </summary>
    public void FitCamera(float punch)
    {
        Selector sel = Selector.Instance;
        OrbitCamera cam = OrbitCamera.Instance;
        cam.defaultRadius = 10f;

        if (toggle3D)
        {
            if (sel.SelectedList.Count > 0)
            {
                if (sel.IsSingleSelected())
                {
                    BaseObject single = sel.SelectedList[0];
                    bool hasInfo = false;

                    //保存地块的视角信息
                    if (single is Placement)
                    {
                        Placement p = single as Placement;
                        if (p.CamInfo != null)
                        {
                            Vector3 from = p.transform.TransformPoint(p.CamInfo[0]);
                            Vector3 to = p.transform.TransformPoint(p.CamInfo[1]);
                            cam.FlyTo(from, to);
                            hasInfo = true;
                        }
                    }


                    if (!hasInfo)
                    {
                        // A single object without stored view info falls back to the standard
                        // oblique framing.
                        cam.FitBestView(single.gameObject, new Vector3(-0.6f, 1.2f, -0.8f));
                    }
                }
                else
                {
                    cam.FitBestView(sel.CalculateSelectedBounds(), new Vector3(-0.6f, 1.2f, -0.8f));
                }
            }
            else
            {
                cam.FitBestView(FindCurrentObject(), new Vector3(-0.6f, 1.2f, -0.8f));
            }
        }
        else
        {
            if (Selector.Instance.SelectedList.Count > 0)
            {
                cam.FitBestView(Selector.Instance.CalculateSelectedBounds(), new Vector3(0, 1, 0));
            }
            else
            {
                // The current object is expected to carry a BaseObject, because CompareTag is
                // called on it.
                BaseObject currObj = FindCurrentObject().GetComponent<BaseObject>();
                if (currObj.CompareTag("World"))
                {
                    List<Building> lstBuilding = ObjectManager.Instance.FindAllObjectByType<Building>();

                    // At world level with no buildings, the camera frames a radius of 20 around
                    // the origin instead.
                    if (lstBuilding.Count > 0)
                    {
                        cam.FitBestView(World.current.buildingRoot, Vector3.up);
                    }
                    else
                    {
                        cam.FitBestView(Vector3.zero, 20, Vector3.up);
                    }

                }
                else
                {
                    cam.FitBestView(FindCurrentObject(), new Vector3(0, 2, 0));
                }
            }
            // After framing, the height is clamped: 400 to 1000 for an orthographic camera and
            // -200 to 200 otherwise. For example, an orthographic y of 1200 becomes 1000.
            if (cam.cam.orthographic)
            {
                Vector3 pos = cam.transform.position;
                pos.y = Mathf.Clamp(pos.y, 400, 1000);
                cam.transform.position = pos;
            }
            else
            {
                Vector3 pos = cam.transform.position;
                pos.y = Mathf.Clamp(pos.y, -200, 200);
                cam.transform.position = pos;
            }
        }
        cam.PunchDistance(punch);

        // Listeners are told only when something is selected; framing the current object raises
        // nothing.
        if (OnFocus != null)
        {
            if (sel.SelectedList.Count > 0)
            {
                OnFocus(sel.SelectedList);
            }
        }
    }

    /// <summary>
    /// Clears the expansion flag. Outside editing mode, it also folds the current building's
    /// floors.
    /// </summary>
    public void Reset()
    {
        fShow = false;

        if (Building.current != null && !BaseApp.Instance.IsEditing)
        {
            Building building = Building.current;
            building.FoldingPlans();
        }
    }

    void Update()
    {
        // Hotkeys are ignored while the pointer is over any GUI panel or while the camera is
        // flying.
        if (GUIManager.Instance.IsMouseOverAny() || OrbitCamera.Instance.Flying)
        {
            return;
        }
        if (enableFitKey)
        {
            if (Input.GetKeyDown(KeyCode.F))
            {
                FitCamera();
            }
        }
        if (enableSpaceKey)
        {
            if (Input.GetKeyDown(KeyCode.Space))
            {
                // Space writes the field directly and then calls ChangeToggle, so it takes the
                // same path as the on-screen button.
                toggle3D = !toggle3D;
                ChangeToggle();
            }
        }
    }

    /// <summary>
    /// An inner floor plan returns itself and an outer floor plan returns the world. With no floor
    /// plan, the current building is used, and otherwise the world.
    /// </summary>
    private GameObject FindCurrentObject()
    {
        if (FloorPlan.current != null)
        {
            if (FloorPlan.current.IsInner)
            {
                return FloorPlan.current.gameObject;
            }
            else
            {
                return World.current.gameObject;
            }
        }
        else if (Building.current != null)
        {
            return Building.current.gameObject;
        }
        else
        {
            return World.current.gameObject;
        }
    }

    [Skip]
    void DelayUpdateWallTexPos()
    {
        // Runs through Invoke by name from ChangeToggle, so renaming this method breaks that call.
        // It restores the length-text flag saved there.
        Wall.EnableAllLengthText = enableAllLengthText;
    }

    /// <summary>
    /// Works on the main camera's OrbitCamera, and only when the camera's projection disagrees with
    /// toggle3D. If they already match, or the main camera has no OrbitCamera, only OnChanged
    /// fires. Switching to 3D enables rotation and movement, limits pitch to 2-65, frames the view
    /// and pushes out by 2.5. Switching to 2D turns off wall length text for 0.1 seconds, locks
    /// rotation and movement, frames from above, pushes out by 5.5 and clamps the height.
    /// </summary>
    public void ChangeToggle()
    {
        OrbitCamera cam = Camera.main.GetComponent<OrbitCamera>();

        if (cam)
        {
            if (toggle3D && cam.cam.orthographic)
            {
                cam.enableRot = true;
                cam.enableMove = true;
                cam.Change3D(true);
                cam.pitchLimit = new Vector2(2, 65);
                if (Selector.Instance.SelectedList.Count > 0)
                {
                    cam.FitBestView(Selector.Instance.CalculateSelectedBounds(), new Vector3(-1, 1.5f, -1.5f));
                }
                else
                {
                    cam.FitBestView(FindCurrentObject(), new Vector3(-1, 1.5f, -1.5f));
                }
                cam.PunchDistance(2.5f);
                BaseApp.Instance.SettingPanelEffects();
            }

            if (!toggle3D && !cam.cam.orthographic)
            {
                enableAllLengthText = Wall.EnableAllLengthText;
                Wall.EnableAllLengthText = false;
                Invoke("DelayUpdateWallTexPos", 0.1f);
                cam.enableRot = false;
                cam.enableMove = false;
                cam.Change3D(false);
                cam.defaultRadius = 10f;
                if (Selector.Instance.SelectedList.Count > 0)
                {
                    cam.FitBestView(Selector.Instance.CalculateSelectedBounds(), new Vector3(0, 1, 0));
                }
                else
                {
                    cam.FitBestView(FindCurrentObject(), new Vector3(0, 2, 0));
                }
                cam.PunchDistance(5.5f);
                // The projection is checked again after Change3D(false), so the clamp applies only
                // if the camera actually became orthographic.
                if (cam.cam.orthographic)
                {
                    Vector3 pos = cam.transform.position;
                    pos.y = Mathf.Clamp(pos.y, 400, 1000);
                    cam.transform.position = pos;
                }
                BaseApp.Instance.SettingPanelEffects();
            }
        }
        if (OnChanged != null)
        {
            OnChanged(toggle3D);
        }
    }

}	
}
