/*
 * In-game script console drawn with IMGUI. Ctrl+backquote toggles it, and typed text runs on
 * either the Scorpio or the Jurassic engine. Output and errors from ScriptManager events land in a
 * scrolling log, with errors shown in red. Start reads the engine choice and subscribes both
 * handlers, ResetSize lays out every rectangle from the screen and catalog panel size, and OnGUI
 * redraws and re-lays out whenever the screen size changes. Inputs that run without error go into
 * a history that Ctrl+Up and Ctrl+Down walk through.
 */
using UnityEngine;
using System.Collections.Generic;
using Jurassic;
using Scorpio.Exception;

namespace Dranonor
{
/// <summary>
/// 脚本控制台，可方便测试
/// </summary>
public class ScriptConsole : MonoBehaviour
{
    public static ScriptConsole Instance { get; private set; }

    private Vector2 screenSize;
    private Rect bodyRect;//主体框大小
    private Rect showRect;//滚动区域大小
    private Rect inputRect;//输入框大小
    private Rect okBtnRect;//OK按钮大小
    private Rect clearBtnRect;//Clear按钮大小
    private Rect closeBtnRect;//关闭按钮大小

    private GUISkin skin;

    protected class TextInfo{
		public int type;//0普通信息，1错误信息
		public string text = string.Empty;
		/// <summary>
		/// Measured label size. Zero means not measured yet, so OnGUI recomputes it, and ResetSize
		/// clears it to force a new measurement.
		/// </summary>
		public	Vector2	size = Vector2.zero;

		public TextInfo (int type, string text)
		{
			this.type = type;
			this.text = text;
		}
	}

	private List<TextInfo> textInfos = new List<TextInfo> ();//所有输出的信息
	private List<string> historyStrs = new List<string> ();//历史输入记录
	private string inputStr = string.Empty;//输入区域
	private Vector2	scrollPos = Vector2.zero;

	private bool showConsole = false;//控制面板显示与隐藏
	private bool scrollToBottom = false;//滚动条到最底部
	/// <summary>
	/// After each successful run this points one past the last history entry, so the first Ctrl+Up
	/// lands on the latest input.
	/// </summary>
	private int index = 0;//高亮行index
    public bool IsJurassic = true; //使用的脚本引擎，true = Jurassic，false = Scorpio
    public bool Show {
        get { return showConsole; }
        set {
            showConsole = value;
        }
    }

    /// <summary>
    /// When true, any incoming print or error opens a hidden console; Start sets it to true.
    /// </summary>
    public bool OpenCatch
    {
        get; set;
    }

    /// <summary>
    /// 单件
    /// </summary>
    void Awake()
    {
        // Each Awake overwrites Instance, so the last console to wake is the one reachable
        // statically.
        Instance = this;
    }

    void Start() {
        skin = Resources.Load("Skins/BlackGloss/_BlackGloss") as GUISkin;

        // The engine follows the first letter of the configured language name: s or S picks
        // Scorpio, j or J picks Jurassic, and anything else keeps the inspector value.
        if (UserInfo.usedScriptLanguageName.StartsWith("s") || UserInfo.usedScriptLanguageName.StartsWith("S"))
        {
            IsJurassic = false;
        }
        else if(UserInfo.usedScriptLanguageName.StartsWith("j") || UserInfo.usedScriptLanguageName.StartsWith("J"))
        {
            IsJurassic = true;
        }
        OpenCatch = true;
        ScriptManager.GetInstance().CatchInfoEvent += CatchInfoToConsole;
		ScriptManager.GetInstance ().PrintInfoEvent += PrintInfoToConsole;
        ResetSize();
        Show = false;
    }

    /*按键控制脚本，调试非常麻烦，用此方法就避免打包后不必要的麻烦*/
    void Update()
    {
        // Key presses are ignored while the pointer is over any managed GUI panel.
        if (GUIManager.Instance.IsMouseOverAny())
        {
            return;
        }
        if (Input.GetKeyUp(KeyCode.BackQuote))
        {
            // The toggle fires when backquote is released with either Control key held.
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            {
                Show = !Show;
            }
        }
    }

	public void CatchInfoToConsole(string info)
	{
        // With OpenCatch on, an error forces the console open so it gets logged; with OpenCatch
        // off and the console hidden, the message is dropped.
        if(!Show && OpenCatch)
        {
            Show = true;
        }
		if (Show) {
			textInfos.Add (new TextInfo (1, info));
			scrollToBottom = true;
		}
    }

	public void PrintInfoToConsole(string info)
	{
        if (!Show && OpenCatch)
        {
            Show = true;
        }
        // Follows the same rule as errors, but logs the message as plain text.
        if (Show) {
			textInfos.Add (new TextInfo (0, info));
			scrollToBottom = true;
		}
	}

    void ResetSize() {
        screenSize = new Vector2(Screen.width, Screen.height);
        // Worked layout for a 1920x1080 screen with a 300-wide catalog panel: body
        // (0,830,1620,250), input (5,1025,1525,50), log area (5,835,1610,185), Execute button
        // (1535,1025,80,22.5), Clear button 27.5 lower, close button at (1596,834).
        int bodyHeight = 250;

        bodyRect = new Rect(0, Screen.height - bodyHeight, Screen.width - BaseApp.Instance.GetCatalogPanelWidth(), bodyHeight);
        int padding = 5;
        int btnWidth = 80;
        int inputHeight = 50;

        inputRect = new Rect(padding, bodyRect.y + (bodyRect.height - inputHeight - padding), bodyRect.width - btnWidth - padding * 3, inputHeight);

        showRect = new Rect(bodyRect.x + padding, bodyRect.y + padding, bodyRect.width - padding * 2, bodyRect.height - padding * 3 - inputHeight);

        // Button x values are measured from bodyRect.width, which works as a right edge because
        // the body starts at x 0.
        okBtnRect = new Rect(bodyRect.width - padding - btnWidth, inputRect.y, btnWidth, (inputHeight - padding) * .5f);

        clearBtnRect = okBtnRect;
        clearBtnRect.y += clearBtnRect.height + padding;

        closeBtnRect = new Rect(bodyRect.width - 24, bodyRect.y + 4, 20, 20);

        // Clearing the cached sizes makes OnGUI remeasure every message with the current skin.
        for (int i = 0; i < textInfos.Count; i++)
        {
            textInfos[i].size = Vector2.zero;
        }
    }

	void OnGUI ()
	{
		if(!showConsole)
			return;

        if (skin != null)
        {
            GUI.skin = skin;
        }
        // Rects are rebuilt whenever the screen size differs from the one stored by ResetSize.
        if (Screen.width != screenSize.x || Screen.height != screenSize.y)
        {
            ResetSize();
        }
		// 快捷键
		Event e = Event.current;
		if (e.control)
		{
			// History browsing steps index down or up and clamps it to the list. With three
			// entries and index 3, Ctrl+Up shows entry 2, the latest.
			if (e.keyCode == KeyCode.UpArrow && e.type == UnityEngine.EventType.KeyDown && historyStrs.Count > 0)
			{
				-- index;
				index = Mathf.Clamp (index, 0, historyStrs.Count - 1);
				inputStr = historyStrs [index];				
			}
			else if (e.keyCode == KeyCode.DownArrow && e.type == UnityEngine.EventType.KeyDown && historyStrs.Count > 0)
			{
				++ index;
				index = Mathf.Clamp (index, 0, historyStrs.Count - 1);
				inputStr = historyStrs [index];
			}
			else if (e.keyCode == KeyCode.Return && e.type == UnityEngine.EventType.KeyDown)
			{
				// Returns right after running, so nothing else is drawn for that event.
				Execute ();
				return;
			}
		}
		// 主体框
		GUI.Box (bodyRect, string.Empty);

        // 滚动区域
		if (textInfos.Count > 0) {
			float space = 2f;
			Vector2 sizeMax = new Vector2 (showRect.x, 0f);
			for (int i = 0; i < textInfos.Count; i++) {
				// Each size is measured once with the label style and then cached.
				if(textInfos[i].size == Vector2.zero){
					textInfos[i].size = GUI.skin.label.CalcSize(new GUIContent(textInfos[i].text));
				}

				sizeMax.y += textInfos[i].size.y;

				if(sizeMax.x < textInfos[i].size.x){
					sizeMax.x = textInfos[i].size.x;
				}
			}

			// Content height is the sum of message heights plus 2 per message, less one. Width is
			// the widest message, starting no smaller than showRect.x.
			Rect contentRect = new Rect (showRect.x, showRect.y, sizeMax.x, sizeMax.y + space * textInfos.Count - 1);
				
			// The jump to the bottom waits until the log overflows; until then the flag stays set.
			if (scrollToBottom && contentRect.height > showRect.height)
			{
				scrollPos.y = contentRect.height - showRect.height;
				scrollToBottom = false;
			}
			scrollPos = GUI.BeginScrollView (showRect, scrollPos, contentRect);
			float curHeight = 0f;
			for (int i = 0; i < textInfos.Count; i++) {
				if(textInfos[i].type == 0)
				{
					Rect rect = new Rect (showRect.x, showRect.y + curHeight, textInfos[i].size.x, textInfos[i].size.y);
					GUI.Label (rect, textInfos[i].text);
				}
				else if(textInfos[i].type == 1)
				{
					// Error lines swap the shared label color to red and restore it right after,
					// so later labels keep the skin color.
					Color color = GUI.skin.label.normal.textColor;
					GUI.skin.label.normal.textColor = Color.red;
					Rect rect = new Rect (showRect.x, showRect.y + curHeight, textInfos[i].size.x, textInfos[i].size.y);
					GUI.Label (rect, textInfos[i].text);
					GUI.skin.label.normal.textColor = color;
				}					
					// Rows are stacked by measured height plus the 2-pixel gap, matching the
					// content size computed above.
					curHeight += textInfos[i].size.y + space;
			}
			GUI.EndScrollView ();
		} 

        // 输入框

        inputStr = GUI.TextArea(inputRect, inputStr);
        // Button captions follow the current language: English when it is en, Chinese otherwise.
        string exec_info = Language.language == "en" ? "Execute" : "执行";
        if (GUI.Button(okBtnRect, exec_info)) {
			Execute ();
		}
        string clear_info = Language.language == "en" ? "Clear" : "清除";
        if (GUI.Button(clearBtnRect, clear_info)) {
			Clear ();
		}

        // 关闭
        if (GUI.Button(closeBtnRect, "X")){
            Show = false;
        }
    }

	private void Execute(){
        // Empty input does nothing. Only a run that throws no script exception goes into history
        // and clears the input. On error the text stays for editing and the message is logged in
        // red.
        if (!string.IsNullOrEmpty(inputStr)) {
                        if (!IsJurassic)
                        {
                            // 加载脚本
                            try
                            {
                                ScriptManager.GetInstance().GetScript().LoadString(inputStr);
                                historyStrs.Add(inputStr);
                                index = historyStrs.Count;
                                inputStr = string.Empty;
                            }
                            catch (ScriptException e)
                            {
                                textInfos.Add(new TextInfo(1, e.ToString()));
                                scrollToBottom = true;
                            }
                        }
                        else
                        {
                            // 加载脚本
                            try
                            {
                                // Jurassic errors are shown as the script's stack trace rather
                                // than the full exception text.
                                JSManager.Instance.engine.Execute(inputStr);
                                historyStrs.Add(inputStr);
                                index = historyStrs.Count;
                                inputStr = string.Empty;
                            }
                            catch (JavaScriptException e)
                            {
                                textInfos.Add(new TextInfo(1, e.JavaScriptStackTrace));
                                scrollToBottom = true;
                            }
                        }
		}
	}

	/// <summary>
	/// Clears the input and the whole log; history is kept.
	/// </summary>
	public void Clear(){
		inputStr = string.Empty;
		textInfos.Clear ();
	}
}
}
