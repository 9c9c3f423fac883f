/*
 * Captures an image of the world and of every floor of every building, one after another, then
 * posts the images with a JSON index to the server. OnEnable builds two lists in the same order:
 * the objects to visit and ScreenshotData records, as world, then each building followed by its
 * floors. It then starts the IECreateJPEG coroutine, which brings the first queued object into
 * view and sets isScreenshot. The next Update renders the camera into a 4000x4000 texture, fills
 * the matching record and restarts the coroutine. When the queue is empty the coroutine writes the
 * records as JSON, uploads them and switches to SelectState.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;

namespace Dranonor
{
  /// <summary>
  /// Record for one listed object, with type set to "world", "building" or "floor"; image holds a
  /// Base64 JPEG, and scale and center are taken from the camera when the image is captured.
  /// </summary>
  internal class ScreenshotData
  {
    public float scale;
    public Vector2 center;
    public string id = string.Empty;
    public string name = string.Empty;
    public string caption = string.Empty;
    public string pid = string.Empty;
    public string pname = string.Empty;
    public string pcaption = string.Empty;
    public string image = string.Empty;
    public string type = string.Empty;
  }

  public class ScreenshotMapState : MonoBehaviour
  {
    // 截图次数 
    private int ScreenshotCount;
    // 屏幕截图的宽 
    private float width = 4000;
    // 屏幕截图的高 
    private float height = 4000;
    // hit test 中被使能的platform，保存SelectState当前的值，用以回复 
    private bool isEnabled;
    // 是否截图 
    private bool isScreenshot;
    // 当前位置的世界3d坐标 
    private Vector3 currentPos = Vector3.zero;
    /// <summary>
    /// Target for ReadPixels; each Update capture creates it and destroys it again.
    /// </summary>
    private Texture2D screenshotTexture;
    /// <summary>
    /// Recreated on each OnEnable and written to only after the queue is empty.
    /// </summary>
    private JsonWriter SaveJson;
    /// <summary>
    /// Queue of objects still to visit; the coroutine always takes index 0, and entries are removed
    /// by the coroutine after framing and by Update for buildings, which are never captured.
    /// </summary>
    private List<BaseObject> ScreenshotObjectList = new List<BaseObject> ();
    /// <summary>
    /// Built in the same order as the queue, so ScreenshotCount follows the capture order; building
    /// records stay here without an image.
    /// </summary>
    private List<ScreenshotData> ScreenshotDataList = new List<ScreenshotData>();

    static ScreenshotMapState instance;

    public static ScreenshotMapState Instance { get { return instance; } }

    void Awake ()
    {
      instance = this;
    }

    void OnEnable ()
    {
      // isEnabled records that the Selector was on, so OnDisable turns it back on only in that
      // case.
      if (Selector.Instance.enabled == true) {
        Selector.Instance.enabled = false;
        isEnabled = true;
      }
      if (ToolBoxPanel.Instance) {
        ToolBoxPanel.Instance.gameObject.SetActive (false);
      }
      WebWork.Instance.HideUI ();
      SaveJson = new JsonWriter ();
      // Clearing before the rebuild keeps a previous run's entries from shifting the order.
      ScreenshotObjectList.Clear ();
      ScreenshotDataList.Clear ();

      // The world goes first; with one building of two floors the lists hold world, building,
      // floor, floor.
      ScreenshotObjectList.Add(World.current);
      ScreenshotData WorldScreenshotData = new ScreenshotData();
      WorldScreenshotData.id = World.current.ID;
      WorldScreenshotData.name = World.current.Name;
      WorldScreenshotData.caption = UserInfo.sceneName;
      WorldScreenshotData.type = "world";
      ScreenshotDataList.Add(WorldScreenshotData);
      List<Building> buildings = World.current.buildingList;
      // Sorts World.current.buildingList itself in place by name, so the world's own list order
      // changes; the caption below numbers buildings from "1" in that order.
      buildings.Sort(delegate(Building a, Building b) {
        return a.name.CompareTo(b.name);
      });
      for (int i = 0; i < buildings.Count; ++i)
      {
        Building building = buildings[i];
        List<FloorPlan> floors = building.planList;
        // Basements and upper floors each have their own counter, restarted for every building.
        int floor = 1, basement = 1;
        ScreenshotData buildingScreenshotData = new ScreenshotData();
        buildingScreenshotData.type = "building";
        buildingScreenshotData.id = building.ID;
        buildingScreenshotData.name = building.Name;
        buildingScreenshotData.caption = string.Empty + (i + 1);
        ScreenshotDataList.Add(buildingScreenshotData);
        ScreenshotObjectList.Add(building);
        for (int j = 0; j < floors.Count; ++j)
        {
          FloorPlan floorPlan = floors[j];
          ScreenshotObjectList.Add(floorPlan);
          ScreenshotData floorScreenshotData = new ScreenshotData();
          floorScreenshotData.type = "floor";
          floorScreenshotData.id = floorPlan.ID;
          floorScreenshotData.name = floorPlan.Name;
          float yPosition = floorPlan.transform.position.y;
          // Floors whose y position is below -1 count as basements; planList y positions -6, -3,
          // 0, 3 give captions B1, B2, F1, F2, numbered in list order.
          if (yPosition < -1f)
          {
            floorScreenshotData.caption = "B" + basement;
            basement++;
          }
          else
          {
            floorScreenshotData.caption = "F" + floor;
            floor++;
          }
          ScreenshotDataList.Add(floorScreenshotData);
        }
      }
      // Starts the first capture cycle; each later cycle is started by Update.
      CreateJPEG ();
    }

    protected void CheckUnderGround ()
    {
      if (LevelManager.Instance.InPlanOfBuilding == false) { return; }
      float yPosition = FloorPlan.current.transform.position.y;
    }

    void CreateJPEG ()
    {
      StartCoroutine (IECreateJPEG ());
    }
      
    /// <summary>
    /// Each run does one step: with objects queued it frames the head of the queue and raises
    /// isScreenshot for Update, otherwise it builds the JSON and uploads.
    /// </summary>
    IEnumerator IECreateJPEG ()
    {
      yield return new WaitForEndOfFrame ();
      BaseObject bo = null;
      if (ScreenshotObjectList.Count != 0) {
        bo = ScreenshotObjectList [0];
      }
      if (bo != null) {
        ToolBoxPanel.Instance.gameObject.SetActive(false);
        // Switches the shown level to the object, then waits one second and runs IEBuilded before
        // forcing the 2D view.
        LevelManager.Instance.ChangeObjLevel(bo);
        yield return new WaitForSeconds(1.0f);
        yield return StartCoroutine(IEBuilded());
        Switch3DPanel.Instance.Toggle3D = false;
        yield return new WaitForEndOfFrame();
        // When bo is a floor plan, its dump plane and the floor below's reference
        // display are hidden so they stay out of the image.
        if(Building.current)
        {
          var fp = bo as GallaTo.FloorPlan;
          if(fp != null) {
          fp.DumpPlane.SetActive(false);
          var belowPlan = Building.current.FindPrevPlan(fp) as GallaTo.FloorPlan;
          if(belowPlan != null) {
          belowPlan.EnableReferenceMode = false;
          }
          }
          // currentPos is the point whose screen position becomes the record's center: the current
          // building's position, or the world's when no building is current.
          currentPos = Building.current.transform.position;
        }
        else
        {
          currentPos = World.current.transform.position;
        }
        // Removing the head here means index 0 is the next object when Update restarts the
        // coroutine.
        ScreenshotObjectList.RemoveAt(0);
        OrbitCamera orbit = OrbitCamera.Instance;
        orbit.defaultRadius = 0.5f;
        // Frames the object picked by FindCurrentObject; a one-second pause follows before the
        // capture flag is raised.
        orbit.FitBestView (FindCurrentObject(), new Vector3 (0.0f, 0.9f, 0.0f));
        orbit.PunchDistance (0.5f);
        yield return !orbit.Flying;
        yield return new WaitForSeconds(1.0f);
        // Update sees this flag on its next call and does the rendering.
        isScreenshot = true;
      } else {
        // The form carries sceneid, one field per captured record id holding its image, and the
        // json index.
        WWWForm form = new WWWForm ();
        form.AddField ("sceneid", UserInfo.sceneID);
        // Record 0 is always the world, since OnEnable adds it first.
        ScreenshotData bsd = ScreenshotDataList[0];
        SaveJson.WriteObjectStart();
        // Resulting shape: { worldId: { name, caption, center, scale, buildings: { buildingId: {
        // name, caption, floors: { floorId: { name, caption, center, scale } } } } } }.
        SaveJson.WritePropertyName(bsd.id);
        SaveJson.WriteObjectStart();
        SaveJson.WritePropertyName("name");
        SaveJson.Write(bsd.name);
        SaveJson.WritePropertyName("caption");
        SaveJson.Write(bsd.caption);
        SaveJson.WritePropertyName("center");
        SaveJson.Write(StringConverter.ToString(bsd.center));
        SaveJson.WritePropertyName("scale");
        SaveJson.Write(bsd.scale.ToString());
        form.AddField(bsd.id, bsd.image);
        SaveJson.WritePropertyName("buildings");
        SaveJson.WriteObjectStart();
        string curBuildingId = string.Empty, lastBuildingId = string.Empty;
        // Records are read in the order they were added, so every floor follows the building it
        // belongs to.
        for(int i = 1; i < ScreenshotDataList.Count; ++i)
        {
          ScreenshotData csd = ScreenshotDataList[i];
          if(csd.type == "building")
          {
            // The first building opens its object without closing anything, and setting
            // lastBuildingId keeps the check below from firing for it.
            if(curBuildingId == string.Empty)
            {
              curBuildingId = csd.id;
              lastBuildingId = csd.id;
              SaveJson.WritePropertyName(csd.id);
              SaveJson.WriteObjectStart();
            }
            // A later building first closes the previous building's floors object and then that
            // building's object.
            if(csd.id != lastBuildingId)
            {
              SaveJson.WriteObjectEnd();
              SaveJson.WriteObjectEnd();
              SaveJson.WritePropertyName(csd.id);
              SaveJson.WriteObjectStart();
            }
            SaveJson.WritePropertyName("name");
            SaveJson.Write(csd.name);
            SaveJson.WritePropertyName("caption");
            SaveJson.Write(csd.caption);
            SaveJson.WritePropertyName("floors");
            SaveJson.WriteObjectStart();
            lastBuildingId = csd.id;
          }
          else
          {
            // Floors are written into the open floors object; only floors and the world add form
            // fields, building records add none.
            ScreenshotData sd = ScreenshotDataList[i];
            SaveJson.WritePropertyName(sd.id);
            SaveJson.WriteObjectStart();
            SaveJson.WritePropertyName("name");
            SaveJson.Write(sd.name);
            SaveJson.WritePropertyName("caption");
            SaveJson.Write(sd.caption);
            SaveJson.WritePropertyName("center");
            SaveJson.Write(StringConverter.ToString(sd.center));
            SaveJson.WritePropertyName("scale");
            SaveJson.Write(sd.scale.ToString());
            SaveJson.WriteObjectEnd();
            form.AddField(sd.id, sd.image);
          }
        }
        // Closes the last building's floors and building when there is one, then buildings, the
        // world entry and the root.
        if(curBuildingId != string.Empty)
        {
          SaveJson.WriteObjectEnd();
          SaveJson.WriteObjectEnd();
        }
        SaveJson.WriteObjectEnd();
        SaveJson.WriteObjectEnd();
        SaveJson.WriteObjectEnd();
        form.AddField("json", SaveJson.ToString ());
        Dictionary<string, string> headers = form.headers;
        // Replaces the form's content type so that it includes the UTF-8 charset.
        headers["Content-Type"] = "application/x-www-form-urlencoded; charset=UTF-8";
        WWW www = new WWW (BaseApp.Instance.hostUrl + "/plan/basemap", form.data, headers);
        yield return www;
        // An error only goes to the log; in either case the view returns to the world level and
        // SelectState.
        if (www.error != null) {
          Debug.Log (www.error);
        } else {
          Debug.Log (www.text);
          InfoPushPanel.Instance.ShowInfo (Language.get("上传完成"), 3.0f);
        }
        LevelManager.Instance.ChangeObjLevel (World.current);
        StateManager.Instance.ChangeState("SelectState");
      }
    }

    /// <summary>
    /// Waits before the 2D switch; both branches end on a WaitForEndOfFrame, and the building
    /// branch yields once before that.
    /// </summary>
    IEnumerator IEBuilded ()
    {
      bool builded = true;
      if (Building.current) {
        yield return (Building.current.IsBuildedChildren== builded);
        yield return new WaitForEndOfFrame ();
      }
      else {
        yield return new WaitForEndOfFrame ();
      }
    }

    /// <summary>
    /// Picks the object to frame: an inner floor plan itself, the world for any other floor plan,
    /// otherwise the current building or, when there is none, the world.
    /// </summary>
    GameObject FindCurrentObject()
    {
      if (FloorPlan.current != null) {
        if (FloorPlan.current.IsInner) {
          return FloorPlan.current.gameObject;
        }
        return World.current.gameObject;
      } else {
        if (Building.current != null) {
          return Building.current.gameObject;
        }
        return World.current.gameObject;
      }
    }

    void Update() {
      // Rendering happens here, once per request from the coroutine, and the flag is cleared
      // before the next cycle starts.
      if (isScreenshot) {
        // 创建临时渲染纹理          
        RenderTexture screenshotRenderTexture = new RenderTexture(Mathf.FloorToInt(width), Mathf.FloorToInt(height), 24);
        // 将临时渲染纹理设置目标纹理
        Camera.main.targetTexture = screenshotRenderTexture;
        // The texture has the same size as the render texture, so ReadPixels copies the full
        // 4000x4000 image.
        screenshotTexture = new Texture2D(Mathf.FloorToInt(width), Mathf.FloorToInt(height), TextureFormat.RGB24, false);
        // 相机执行拷贝  
        Camera.main.Render();
        // 设置当前执行渲染纹理为临时渲染纹理 
        RenderTexture.active = screenshotRenderTexture;
        // 纹理赋值  
        screenshotTexture.ReadPixels(new Rect(0f, 0f, Mathf.FloorToInt(width), Mathf.FloorToInt(height)), 0, 0);
        // Apply所有更改  
        screenshotTexture.Apply();
        // Building records are skipped, so ScreenshotCount points at the record for the object
        // just framed.
        ScreenshotData sd = ScreenshotDataList[ScreenshotCount];
        sd.image = Convert.ToBase64String(screenshotTexture.EncodeToJPG());
        // Scale is the orthographic size divided by the image width; an orthographicSize of 20
        // gives 20 / 4000 = 0.005.
        sd.scale = Camera.main.orthographicSize / width;
        Vector3 p = Camera.main.WorldToScreenPoint(currentPos);
         // y is flipped against the image height, so a screen y of 1000 is stored as 4000 - 1000 =
         // 3000, counted from the top.
         Vector2 sp = new Vector2(p.x, height - p.y);
        sd.center = sp;
        // 重置相关参数，以使用camera继续在屏幕上显示  
        Camera.main.targetTexture = null;
        RenderTexture.active = null;
          // Both textures are destroyed once the JPEG is encoded, so each capture makes new ones.
          Destroy(screenshotRenderTexture);
          Destroy(screenshotTexture);
        ScreenshotCount++;
        isScreenshot = false;
        // A building's record and its queue entry are skipped together to keep the two in step;
        // after the world capture the count goes from 1 to 2 and the building leaves index 0.
        if (ScreenshotCount < ScreenshotDataList.Count && ScreenshotDataList[ScreenshotCount].type == "building") {
          ScreenshotObjectList.RemoveAt (0);
          ScreenshotCount++;
        }
        // Starts the next capture, or the upload once the queue is empty.
        CreateJPEG ();

      }
    }

    void _Update()
    {

    }

    /// <summary>
    /// Undoes what OnEnable switched off and resets the lists and counter for the next run; the 3D
    /// toggle and the toolbox are set on whatever their earlier state.
    /// </summary>
    void OnDisable ()
    {
      if (isEnabled) {
        Selector.Instance.enabled = true;
      }
      WebWork.Instance.ShowUI ();
      Switch3DPanel.Instance.Toggle3D = true;
      ToolBoxPanel.Instance.gameObject.SetActive (true);
      ScreenshotObjectList.Clear ();
      ScreenshotDataList.Clear ();
      ScreenshotCount = 0;
    }
  }
}
