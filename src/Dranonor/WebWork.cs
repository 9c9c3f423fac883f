/*
 * Connects the Unity scene to the hosting web page. It checks login over HTTP, captures the main
 * camera into textures, and uploads scenes, screenshots and exported JSON either to the host
 * server or to page JavaScript through Application.ExternalCall. Awake sets the static Instance
 * and Start caches Camera.main, so the capture coroutines need Start to have run first. HideUI
 * records which panels were visible in UIShowStates and restoreObj, and ShowUI reads them back, so
 * the two are meant to run as a pair around a capture. saveModel and uploadModel depend on
 * printScreenSaveTexture from an earlier OpenSavePanel capture, because their shared upload
 * coroutine encodes it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using LitJson;

namespace Dranonor {
public class WebWork : MonoBehaviour {
	
	/// <summary>
	/// Awake sets this, so it refers to the most recently woken WebWork. LoginCallback also reaches
	/// the panel methods through it.
	/// </summary>
	public static WebWork Instance { get; private set; }
	
	private Camera mainCam;

	/// <summary>
	/// Holds the capture made by PrintScreenToPNG or IEScreenshotToP2Server. The upload coroutines
	/// encode it and then destroy it.
	/// </summary>
	public Texture2D		printScreenTexture;
	/// <summary>
	/// Chooses the capture size. 0 keeps the screen size but caps the width at 1920, 1 gives
	/// 3072x1728, and 2 gives 4096x2304. Any other value keeps the full screen size.
	/// </summary>
	public int				printScreenTextureType;

	/// <summary>
	/// Fixed 1100x656 capture made before saving. UploadJsonToService encodes it and destroys it.
	/// </summary>
	public Texture2D		printScreenSaveTexture;
	[HideInInspector]
	public bool isPublicScene = true;
	/// <summary>
	/// Holds the action that LoginCallback performs after the login check. checkLogin sets it, and
	/// it defaults to save.
	/// </summary>
	string loginType = "save";
	/// <summary>
	/// HideUI records visibility here for ShowUI. Index 0 is the level panel, 1 is Switch3DPanel
	/// and 2 is the color panel.
	/// </summary>
	bool[] UIShowStates = new bool[]{ true, true, false };
    /// <summary>
    /// When set, ShowUI keeps panels hidden. Index 0 is the tool box and index 1 is the group of
    /// editing panels.
    /// </summary>
    public bool[] AlwaysHidePanel = new bool[2];
	
	void Awake(){
		Instance = this;
	}

	// Use this for initialization
	void Start () {
		mainCam = Camera.main;
	}

	#region loadModel
	public void loadModel( string json ) {

	}
	#endregion

	#region checkLogin

	/// <summary>
	/// The type is stored before the request starts because LoginCallback reads it only after the
	/// response arrives. A second call made before then replaces it.
	/// </summary>
	public void checkLogin( string type )
	{
		loginType = type;
		StartCoroutine( checkLoginIE() );
	}

	IEnumerator checkLoginIE()
	{
		string url = BaseApp.Instance.hostUrl + "/rest/web/user/current/";
		WWW www = new WWW (url);
		yield return www;

		Debug.Log( "登录检测:" + www.text );

		// The response is expected to be JSON with a content field. The iframe check runs first,
		// so when UserInfo.iframe is "true" the login state is ignored.
		JsonData jsonData = JsonMapper.ToObject( www.text );

		if ( UserInfo.iframe.Equals( "true" ) ) {
			LoginCallback();
		}else if ( !jsonData["content"].ToString().Equals( "请先登录" ) ) {
			LoginCallback();
		}else{
			Application.ExternalCall ("uModel.login", "");
		}
	}

	/// <summary>
	/// Dispatches on loginType. save captures the save thumbnail, screen opens the screenshot
	/// panel, and the three texture types forward a request to the page. An unknown type runs only
	/// the final notification.
	/// </summary>
	public void LoginCallback () {
		if (loginType.Equals ("save")) {
			OpenSavePanel ();
		} else if (loginType.Equals ("screen")) {
			Instance.ShowPrintScreenPanel ();
		} else if (loginType.Equals ("CustomTexture")) {
			Application.ExternalCall ("uModel.externalInterface", "texture","CustomTexture", "");
		} else if (loginType.Equals ("BaseMap")) {
            Application.ExternalCall("uModel.externalInterface", "texture", "BaseMap", "");
		} else if (loginType.Equals ("MyCustomTexture")) {
			Application.ExternalCall ("uModel.externalInterface", "my");
		} 
        // Runs after every branch, including save and screen.
        WebCall.Instance.NotifyMessage("CustomTexture");
    }

	#endregion

	#region saveModel
	/// <summary>
	/// Builds the compact JSON param for the save endpoint. The id key is left out when sceneID is
	/// null or empty. public is written as the string "True" or "False" from bool.ToString, not as
	/// a JSON boolean.
	/// </summary>
	public void saveModel( string sceneID , string sceneName, string sceneTags, string sceneDesc, bool isPublic ) {
		string url = BaseApp.Instance.hostUrl + "/rest/web/model/save/string";

		JsonWriter writer = new JsonWriter();
		writer.PrettyPrint = false;
		writer.WriteObjectStart();

		if ( !string.IsNullOrEmpty( sceneID ) ) {
			writer.WritePropertyName ( "id" );
			writer.Write (sceneID);
		}

		writer.WritePropertyName ( "name" );
		writer.Write (sceneName);

		writer.WritePropertyName ( "tags" );
		writer.Write (sceneTags);

		writer.WritePropertyName ( "public" );
		writer.Write (isPublic.ToString());

		writer.WritePropertyName ( "resourcetype" );
		writer.Write ("uBuilder");

		writer.WritePropertyName ( "descr" );
		writer.Write (sceneDesc);

		writer.WritePropertyName ( "stype" );
		writer.Write (UserInfo.stype);

        writer.WritePropertyName("iframe");
        writer.Write(UserInfo.iframe);	

		writer.WritePropertyName ( "resource" );
		// The serialized scene is written as a string value, so it is escaped inside param rather
		// than nested as an object.
		string content = SceneLoader.Instance.SaveJson();
		writer.Write( content );

		writer.WriteObjectEnd();
		
		StartCoroutine( UploadJsonToService(url, writer.ToString(), true) );
	}

	/// <summary>
	/// Sends the same payload as saveModel to the update endpoint. The id key is always written
	/// here, even when sceneID is empty.
	/// </summary>
	public void uploadModel( string sceneID , string sceneName, string sceneTags, string sceneDesc, bool isPublic ) {
		string url = BaseApp.Instance.hostUrl + "/rest/web/model/update/string";
		
		JsonWriter writer = new JsonWriter();
		writer.PrettyPrint = false;
		writer.WriteObjectStart();

		writer.WritePropertyName ( "id" );
		writer.Write (sceneID);

		writer.WritePropertyName ( "name" );
		writer.Write (sceneName);
		
		writer.WritePropertyName ( "tags" );
		writer.Write (sceneTags);

		writer.WritePropertyName ( "public" );
		writer.Write (isPublic.ToString());

		writer.WritePropertyName ( "resourcetype" );
		writer.Write ("uBuilder");

		writer.WritePropertyName ( "descr" );
		writer.Write (sceneDesc);

		writer.WritePropertyName ( "stype" );
		writer.Write (UserInfo.stype);

        writer.WritePropertyName("iframe");
        writer.Write(UserInfo.iframe);

		writer.WritePropertyName ( "resource" );
		string content = SceneLoader.Instance.SaveJson();
		writer.Write( content );

		writer.WriteObjectEnd();
		
		StartCoroutine( UploadJsonToService(url, writer.ToString(), false) );
	}
	#endregion

	#region HideUI & ShowUI
	/// <summary>
	/// Turns off the UI layers so that a camera render shows only the scene. In editing mode the
	/// viewport is widened to the full screen first, and ShowUI recomputes it later. Each state
	/// that ShowUI must restore is read before its panel is switched off.
	/// </summary>
	public void HideUI() {
		if ( BaseApp.Instance.IsEditing ) {
			Rect viewportRect = new Rect (0, 0, 1, 1);
			mainCam.rect = viewportRect;
		}

		BaseApp.Instance.SetMainPanelEnable ( false );
		
		// The state is recorded only when the instance exists. Otherwise UIShowStates[1] keeps its
		// previous value.
		if ( Switch3DPanel.Instance ) {
			if( Switch3DPanel.Instance.enabled ) {
				UIShowStates[1] = true;
                Switch3DPanel.Instance.enabled = false;
			}else{
				UIShowStates[1] = false;
			}
		}

		BaseApp.Instance.BaseMapHide();
		BaseApp.Instance.SetCatalogPanelEnable ( false );
		if ( ToolBoxPanel.Instance ) {
			ToolBoxPanel.Instance.enabled = false;
		}

		if ( PromptPanel.Instance ) {
			PromptPanel.Instance.enabled = false;
		}

        if ( InfoPushPanel.Instance ) {
            InfoPushPanel.Instance.Show( false );
        }
		
		if ( BaseApp.Instance.GetLevelPanelEnable() ) {
			BaseApp.Instance.SetLevelPanelEnable ( false );
			UIShowStates[0] = true;
		}else{
			UIShowStates[0] = false;
		}

        BaseApp.Instance.SetUndoPanelEnable(false);
		BaseApp.Instance.ShowMiniMenu ( false );
		BaseApp.Instance.SetSimpleHandleEnable( false );
		BaseApp.Instance.SetSavePanelEnable( false );
		BaseApp.Instance.SettingPanelShow( false );
		
		// The color panel state is captured only while editing, so outside editing UIShowStates[2]
		// keeps its last value.
		if ( BaseApp.Instance.IsEditing ) {
			UIShowStates[2] = BaseApp.Instance.GetColorPanelEnable();
			BaseApp.Instance.SetColorPanelEnable ( false );
			BaseApp.Instance.SetFuncTabPanelEnable ( false );
			BaseApp.Instance.SetSearchPageEnable ( false );
			BaseApp.Instance.ShowPropPanel( false );
		}

        // The list is rebuilt on every call and holds only objects that were active.
        // GameObject.Find does not return inactive objects, so anything already hidden is neither
        // recorded nor reactivated later.
        restoreObj.Clear();
        string[] array = new string[] {
            "uGUI/CmdConsolePanel",
            "uGUI/ViewPointMenu",
            "uGUI/ViewPointPanel",
            "uGUI/ViewPointAnimPanel",
        };
        for ( int i = 0; i < array.Length; i++ ) {
			GameObject obj = GameObject.Find( array[i] );
			if ( obj != null && obj.activeSelf ) {
				restoreObj.Add( obj );
				obj.SetActive( false );
			}
		}
	}
	
	List<GameObject> restoreObj = new List<GameObject>();
	public void ShowUI() {
		if ( BaseApp.Instance.IsEditing ) {
			// The viewport keeps the bottom-left part of the screen and leaves strips of catalog
			// width and main-panel height uncovered. For example, Screen.width 1920 with a catalog
			// width of 300 gives (1920-300+1)/1920, about 0.844.
			float width = (Screen.width - BaseApp.Instance.GetCatalogPanelWidth() + 1f ) / Screen.width;
			float height = (Screen.height - BaseApp.Instance.GetMainPanelHeight() + 5f )/ Screen.height;
			Rect viewportRect = new Rect (0, 0, width, height);
			mainCam.rect = viewportRect;
		}
		
		BaseApp.Instance.SetMainPanelEnable ( true );
		
		if ( Switch3DPanel.Instance && UIShowStates[1] ) {
            Switch3DPanel.Instance.enabled = true;
		}
		BaseApp.Instance.SetCatalogPanelEnable ( true );
		// AlwaysHidePanel[0] keeps the tool box off no matter what its state was before HideUI.
		// PromptPanel, by contrast, is re-enabled without any recorded state.
		if ( ToolBoxPanel.Instance && !AlwaysHidePanel[0] ) {
			ToolBoxPanel.Instance.enabled = true;
		}
		
		if ( PromptPanel.Instance ) {
			PromptPanel.Instance.enabled = true;
		}
		if ( UIShowStates[0] ) {
			BaseApp.Instance.SetLevelPanelEnable ( true );
		}

        BaseApp.Instance.SetUndoPanelEnable(true);
		BaseApp.Instance.BaseMapShow();
		BaseApp.Instance.ShowMiniMenu ( true );
		BaseApp.Instance.SetSimpleHandleEnable( true );
		
		// AlwaysHidePanel[1] suppresses every editing panel, including a color panel that was open
		// before HideUI.
		if ( BaseApp.Instance.IsEditing && !AlwaysHidePanel[1] ) {
			if( UIShowStates[2] ) {
				BaseApp.Instance.SetColorPanelEnable ( true );
			}
			BaseApp.Instance.SetFuncTabPanelEnable ( true );
			BaseApp.Instance.SetSearchPageEnable ( true );
			BaseApp.Instance.ShowPropPanel( true );
		}

        for (int i = 0; i < restoreObj.Count; i++)
        {
            restoreObj[i].SetActive(true);
        }
	}
	#endregion

	#region OtherFunction
	/// <summary>
	/// Stops every coroutine on this component. Stopping a save or screenshot partway skips its
	/// cleanup, so the UI can stay hidden or the upload panel can stay shown.
	/// </summary>
	public void StopCoroutines()
	{
		StopAllCoroutines();
	}
	#endregion
	#region PrintScreenToSave
	public void OpenSavePanel(){
		StartCoroutine( PrintScreenToSave() );
	}
	/// <summary>
	/// Hides the UI and waits for the end of the frame so the hiding has taken effect. It then
	/// renders the main camera into an 1100x656 render texture and reads that into
	/// printScreenSaveTexture. ShowUI is not called here, so the save panel opens over the hidden
	/// UI.
	/// </summary>
	IEnumerator PrintScreenToSave(){
		HideUI ();
		
		yield return new WaitForEndOfFrame ();
		
		int width = 1100;
		int height = 656;
		RenderTexture rt = new RenderTexture (width, height, 24);
		mainCam.targetTexture = rt;
		printScreenSaveTexture = new Texture2D (width, height, TextureFormat.RGB24, false);
		
		mainCam.Render ();
		// ReadPixels reads from RenderTexture.active, so the render texture must be made active
		// before the read. Clearing both targetTexture and active afterwards makes later frames
		// render to the screen again.
		RenderTexture.active = rt;
		
		Debug.Log("PrintScreenJPG___ReadPixels:"+width + "_" + height);
		printScreenSaveTexture.ReadPixels (new Rect (0, 0, width, height), 0, 0);
		printScreenSaveTexture.Apply ();
		
		mainCam.targetTexture = null;
		RenderTexture.active = null;
		Destroy (rt);
		
		BaseApp.Instance.SetSavePanelEnable ( true );
	}

	/// <summary>
	/// Encodes the thumbnail as JPG. When UserInfo.saveJavascriptCallback is non-empty, the base64
	/// image and param go to that page function and the scene is marked clean without any server
	/// reply. Otherwise param and the image are posted as a multipart form.
	/// </summary>
	IEnumerator UploadJsonToService( string url, string param, bool newScene ) {
		byte[] bytes = printScreenSaveTexture.EncodeToJPG();
		UploadPanel.Instance.showUploadPanel( Language.get("保存场景中") );

        if (UserInfo.saveJavascriptCallback != string.Empty)
        {
            string imgString = Convert.ToBase64String(bytes);
            Application.ExternalCall(UserInfo.saveJavascriptCallback, imgString, param);
            yield return new WaitForEndOfFrame();
            
            Destroy(printScreenSaveTexture);
            if (CommandManager.Instance)
            {
                CommandManager.Instance.DirtyScene = false;
            }
            UploadPanel.Instance.hideUploadPanel();
        }
        else
        {
            WWWForm form = new WWWForm();
            form.AddField("param", param);
            form.AddBinaryData("file", bytes, "telnerio.jpg", "multipart/form-data");
            WWW w = new WWW(url, form);
            // The texture can be destroyed before the request finishes because only the encoded
            // bytes are sent.
            Destroy(printScreenSaveTexture);

            yield return w;
            if (w.error != null)
            {
                PromptPanel.Instance.ShowInfo(w.error);
                Application.ExternalCall("console.debug", param);
                UploadPanel.Instance.hideUploadPanel();
            }
            else if (w.isDone)
            {
                JsonData jsonData = JsonMapper.ToObject(w.text);
                // The cast requires state to be a JSON boolean. The screenshot and export paths
                // compare it as text instead.
                bool successful = (bool)jsonData["state"];

                if (successful)
                {
                    if (CommandManager.Instance)
                    {
                        CommandManager.Instance.DirtyScene = false;
                    }
                    UserInfo.UpdateParam(jsonData["content"]);
                    
                    // For a scene saved as private, the page is told the scene ID in place of
                    // showing the success panel.
                    if (isPublicScene == false)
                    {
                        UploadPanel.Instance.hideUploadPanel();
                        Application.ExternalCall("uModel.ExecuteJavaScript", "private", UserInfo.sceneID);
                    }
                    else
                    {
                        UploadPanel.Instance.showSuccess(Language.get("保存成功!"));
                    }

					BaseApp.Instance.DeleteAutoSave();
                }
                else
                {
                    UploadPanel.Instance.hideUploadPanel();
                    InfoPushPanel.Instance.ShowInfo(Language.get("保存失败!"), 3);
                    Debug.Log("________保存失败_________" + jsonData["content"].ToString());
                    Debug.Log("________保存失败_________" + param);
                }
            }

        }

		isPublicScene = true;      //设置为私有应该把窗口关掉	
	}

	#endregion
	#region PrintScreenPanel
	/// <summary>
	/// The enabled check keeps a repeated call from running HideUI a second time. A second run
	/// would record the already hidden panels, and ShowUI would then leave them off.
	/// </summary>
	public void ShowPrintScreenPanel(){
		if ( !PrintScreenPanel.Instance.enabled ) {
			StateManager.Instance.ChangeState ( "PrintScreenState" );
			HideUI();
			PrintScreenPanel.Instance.enabled = true;
		}
	}
	
	public void HidePrintScreenPanel(){
		StateManager.Instance.ChangeState ( "SelectState" );
		PrintScreenPanel.Instance.enabled = false;
		ShowUI();
	}
	#endregion PrintScreenPanel

	#region PrintScreenToPNG
	public void PrintScreen(){
		StartCoroutine( PrintScreenToPNG() );
	}

	/// <summary>
	/// Fills printScreenTexture in memory only; no file is written here. The UI is not hidden
	/// first.
	/// </summary>
	IEnumerator PrintScreenToPNG(){
		yield return new WaitForEndOfFrame ();

		float width=Screen.width;
		float height=Screen.height;

		// For type 0 on a screen wider than 1920, the size shrinks to width 1920 and keeps the
		// aspect ratio. For example, 2560x1440 gives bz = 640/2560 = 0.25, so height = 1440 - 360
		// = 1080.
		if(printScreenTextureType==0 &&Screen.width>1920)
		{
			float bz=(Screen.width-1920)/((float)Screen.width);
			width=1920;
			float height1=(height)*bz;
			height=height-height1;
		}
		if(printScreenTextureType==1)
		{
			width=3072;
			height=1728;
		}
		if(printScreenTextureType==2)
		{
			width=4096;
			height=2304;

		}
		// The sizes are floored because the render texture and the texture need whole pixel
		// counts.
		RenderTexture rt = new RenderTexture (Mathf.FloorToInt(width), Mathf.FloorToInt(height), 24);
		mainCam.targetTexture = rt;

		printScreenTexture = new Texture2D (Mathf.FloorToInt(width), Mathf.FloorToInt(height), TextureFormat.RGB24, false);

		mainCam.Render ();
		RenderTexture.active = rt;

		Debug.Log("PrintScreenJPG___ReadPixels:"+width + "_" + height);
		printScreenTexture.ReadPixels (new Rect (0, 0, Mathf.FloorToInt(width), Mathf.FloorToInt(height)), 0, 0);
		printScreenTexture.Apply ();

		mainCam.targetTexture = null;
		RenderTexture.active = null;
		Destroy (rt);
	}

    public void PrintScreenToService() {
		StartCoroutine(UploadPrintScreenToService());
	}
	
	/// <summary>
	/// Expects printScreenTexture from an earlier capture and destroys it on both paths. It calls
	/// ShowUI to undo the HideUI run by ShowPrintScreenPanel, but it leaves the StateManager state
	/// unchanged.
	/// </summary>
	IEnumerator UploadPrintScreenToService()
	{
		PrintScreenPanel.Instance.enabled = false;
		UploadPanel.Instance.showUploadPanel( Language.get("截屏保存中") );

        if (UserInfo.screenshotJavascriptCallback != string.Empty)
        {
            string imgString = Convert.ToBase64String(printScreenTexture.EncodeToJPG());
            Application.ExternalCall(UserInfo.screenshotJavascriptCallback, imgString);
            yield return new WaitForEndOfFrame();
            Destroy(printScreenTexture);
            ShowUI();
            UploadPanel.Instance.hideUploadPanel();

        }
        else
        {
            WWWForm form = new WWWForm();
            form.AddBinaryData("file", printScreenTexture.EncodeToJPG(), "screenShot.jpg", "multipart/form-data");

            // The screenshot is stored on the server under the current UserInfo.sceneID.
            WWW w = new WWW(BaseApp.Instance.hostUrl + "/rest/web/file/save/" + UserInfo.sceneID, form);
            yield return w;

            ShowUI();
            Destroy(printScreenTexture);
            if (w.error != null)
            {
                Debug.Log(w.error);
                PromptPanel.Instance.ShowInfo(Language.get("截图保存出错:") + w.error, 2);
                UploadPanel.Instance.hideUploadPanel();
            }
            else
            {
                Debug.Log(w.text);
                UploadPanel.Instance.showSuccess(Language.get("保存到我的截图中,可以开始分享了!"), "分享");
            }
        }
	}
	#endregion

	#region ScreenshotToP2

	/// <summary>
	/// type sets printScreenTextureType, so the size rules match PrintScreenToPNG. Unlike that
	/// method, the coroutine hides the UI, captures and uploads in one run.
	/// </summary>
	public void ScreenshotToP2( int type ){
		printScreenTextureType = type;
		StartCoroutine( IEScreenshotToP2Server() );
	}

	IEnumerator IEScreenshotToP2Server(){
		HideUI ();
		
		yield return new WaitForEndOfFrame ();

		float width=Screen.width;
		float height=Screen.height;
		if(printScreenTextureType==0 &&Screen.width>1920)
		{
			float bz=(Screen.width-1920)/((float)Screen.width);
			width=1920;
			float height1=(height)*bz;
			height=height-height1;
		}
		if(printScreenTextureType==1)
		{
			width=3072;
			height=1728;
		}
		if(printScreenTextureType==2)
		{
			width=4096;
			height=2304;
			
		}
		RenderTexture rt = new RenderTexture (Mathf.FloorToInt(width), Mathf.FloorToInt(height), 24);
		mainCam.targetTexture = rt;
		
		printScreenTexture = new Texture2D (Mathf.FloorToInt(width), Mathf.FloorToInt(height), TextureFormat.RGB24, false);
		
		mainCam.Render ();
		RenderTexture.active = rt;
		
		printScreenTexture.ReadPixels (new Rect (0, 0, Mathf.FloorToInt(width), Mathf.FloorToInt(height)), 0, 0);
		printScreenTexture.Apply ();
		
		mainCam.targetTexture = null;
		RenderTexture.active = null;
		Destroy (rt);

		WWWForm form = new WWWForm();
		form.AddBinaryData("file", printScreenTexture.EncodeToJPG(), "telnerio.jpg", "multipart/form-data");
		WWW w = new WWW( BaseApp.Instance.hostUrl + "/jsonp/saveFile", form );

		yield return w;

		ShowUI ();
		Destroy (printScreenTexture);

		if (w.error != null) {
			Debug.Log( "Screenshot to p2Server Error 1:" + w.error );
		} else {
			Debug.Log(w.text);
			
			JsonData jsonData = JsonMapper.ToObject( w.text );

			// state is compared as lowercase text, so both the JSON boolean (its ToString gives
			// "True") and string forms are accepted. A reply without a state field is ignored
			// silently.
			if ( jsonData.ContainsKey( "state" ) ) {
				string state = jsonData["state"].ToString().ToLower();
				if ( state == "true" ) {
					Application.ExternalCall("uModel.externalInterface", "p2download", jsonData["content"].ToString());
				}else{
					Debug.Log( "Screenshot to p2Server Error 2:" + jsonData["content"].ToString() );
				}
			}
		}
	}

	#endregion

	#region ExportJson

	public void UploadExportJsonData( string exportStr ){
		StartCoroutine( IEUploadExportJsonData( exportStr ) );
	}

	/// <summary>
	/// Waits one frame, wraps the export string in a JSON object with a fixed file name, and posts
	/// it as the url-encoded param field. The export panel is closed after the request, whether it
	/// failed or succeeded.
	/// </summary>
	IEnumerator IEUploadExportJsonData( string content ){
		yield return new WaitForEndOfFrame ();

		JsonWriter writer = new JsonWriter();
		writer.PrettyPrint = false;
		writer.WriteObjectStart();
		
		writer.WritePropertyName ( "name" );
		writer.Write ("udcb.json");
		
		writer.WritePropertyName ( "content" );
		writer.Write( content );
		
		writer.WriteObjectEnd();
		
		WWWForm form = new WWWForm();
		form.AddField ("param", writer.ToString () );
		
		// The form's header dictionary gets a UTF-8 url-encoded Content-Type, and the raw
		// form.data is sent with it through the WWW constructor that takes headers.
		Dictionary<string, string> headers = form.headers;
		headers["Content-Type"] = "application/x-www-form-urlencoded; charset=UTF-8"; 
		WWW w = new WWW ( BaseApp.Instance.hostUrl + "/rest/web/application/string/save", form.data, headers );
		yield return w;
		
		if (w.error != null)
		{
			print( w.error );
		}else{
			JsonData jsonData = JsonMapper.ToObject( w.text );
			
			if ( jsonData.ContainsKey( "state" ) ) {
				string state = jsonData["state"].ToString().ToLower();
				if ( state == "true" ) {
					Application.ExternalCall("uModel.externalInterface", "download", jsonData["content"].ToString());
					InfoPushPanel.Instance.ShowInfo( Language.get("导出uDCV成功"), 3 );
				}else{
					InfoPushPanel.Instance.ShowInfo( jsonData["content"].ToString(), 3f );
				}
			}
		}
		
		BaseApp.Instance.CloseExportDcvPanel();
	}


    #endregion

    #region js

    public void LoadScriptFromUrl(string url)
    {
        StartCoroutine(IELoadScriptFormUrl(url));
    }

    /// <summary>
    /// Passes the downloaded raw bytes to ScriptManager. A failed download is only logged.
    /// </summary>
    IEnumerator IELoadScriptFormUrl(string url)
    {
        WWW www = new WWW(url);
        yield return www;

        if (www.error != null)
        {
            Debug.Log(www.error);
        }
        else
        {
            ScriptManager.GetInstance().LoadFile(www.bytes);
        }
    }

    #endregion

}

}
