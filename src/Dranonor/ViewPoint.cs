/*
 * Holds saved camera views and view animations, reading and writing them with LitJson.
 * ViewPointBase holds the identity fields and screenshot handling, and ViewPoint adds a
 * scene-state snapshot from SnapshotManager. ViewPointKey adds timing and a subtitle for one
 * animation step, and ViewPointAnim groups keys, reporting stored totals until its keys are
 * loaded. The subclasses' ToJson and FromJson hide the base methods instead of overriding them, so
 * the keys written depend on the declared type of the reference.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using LitJson;

using static Dranonor.Util;

namespace Dranonor
{
public class ViewPointBase
{
    public static Vector2 size = new Vector2(480, 320);

    public string dir;      //截图目录
    public string name;     //名字
    public bool showIn3D;	//是否显示在3D视图中
	public Texture2D screenShot;//视点截屏图片
    public string imgURL;   //截图服务器URL

    static Action<string> nc;

    public ViewPointBase()
    {
        // A new GUID gives each new view its own screenshot directory name.
        dir = System.Guid.NewGuid().ToString();
        showIn3D = true;
        name = string.Empty;
        screenShot = null;
        imgURL = string.Empty;
    }

    public ViewPointBase(JsonData jd)
    {
        FromJson(jd);
    }

    /// <summary>
    /// All four keys are required, and show is parsed from the text of the JSON value. The
    /// screenshot is cleared and has to be fetched with LoadScreenshot.
    /// </summary>
    public void FromJson(JsonData jd)
    {
        dir = jd["dir"].ToString();
        name = jd["name"].ToString();
        imgURL = jd["img"].ToString();
        showIn3D = bool.Parse(jd["show"].ToString());
        screenShot = null;
    }

    public JsonData ToJson()
    {
        JsonData jd = new JsonData();
        jd["dir"] = dir;
        jd["name"] = name;
        jd["img"] = imgURL;
        jd["show"] = showIn3D;
        return jd;
    }

    public static Texture2D ScreenShot(Rect rect)
    {
		Rect oldRect = Camera.main.rect;
		Camera.main.rect = new Rect(0, 0, 1, 1);
		// Renders the main camera at full viewport into an offscreen target of the rect's size
		// (fractions truncated) and reads the rect back into a texture. It then restores the
		// camera's target and viewport rect.
		RenderTexture rt = new RenderTexture((int)rect.width, (int)rect.height, 24);
		Camera.main.targetTexture = rt;
		Camera.main.Render();
		RenderTexture.active = rt;
		Texture2D img = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGB24, false);
		img.ReadPixels(rect, 0, 0);
		img.Apply();
		Camera.main.targetTexture = null;
		RenderTexture.active = null;
		rt.Release();
		UnityEngine.Object.Destroy(rt);
		
		Camera.main.rect = oldRect;
		
		return img;
    }

    /// <summary>
    /// Loads asynchronously; on failure it only logs, so action is not called.
    /// </summary>
    public void LoadScreenshot(Action action)
    {
        ViewPointWebServer.Instance.LoadImage(imgURL, delegate(Texture2D img)
        {
            screenShot = img;
            if (action != null)
            {
                action();
            }
        }, delegate(string error)
        {
            Debug.Log("________视点系统：载入截图出错： " + error);
        });
    }

    public void SaveScreenshot()
    {
    }
}

public class ViewPoint : ViewPointBase
{
    /// <summary>
    /// Scene state that Apply restores; it is null for views built from a ViewPointBase until
    /// FromJson fills it.
    /// </summary>
    public JsonData snapshotData = new JsonData();
    public bool loaded;

    /// <summary>
    /// A new view takes its name from the manager and at once captures the current screen and
    /// scene.
    /// </summary>
    public ViewPoint()
    {
        name = ViewPointManager.Instance.GetViewPointName();
        Snapshot();
    }

	public ViewPoint(ViewPointBase vpb)
	{
		dir = vpb.dir;
		name = vpb.name;
		imgURL = vpb.imgURL;
		showIn3D = vpb.showIn3D;
        screenShot = vpb.screenShot;
		// Only the header fields are copied and loaded is false; with no snapshotData, Apply does
		// nothing.
		snapshotData = null;
        loaded = false;
	}

    public ViewPoint(JsonData jd)
    {
        FromJson(jd);
    }

    public void FromJson(JsonData jd)
    {
        base.FromJson(jd);
        snapshotData = jd["data"];
        loaded = true;
    }

    public virtual void Snapshot()
    {
        // Captures a 480 by 320 image from the screen's bottom-left corner and clears the server
        // URL along with it.
        screenShot = ViewPointBase.ScreenShot(new Rect(0, 0, 480, 320));
        imgURL = string.Empty;
        snapshotData = SnapshotManager.Instance.Snapshot();
    }

    public void Apply()
    {
        if (snapshotData != null)
        {
            SnapshotManager.Instance.Recover(snapshotData);
        }
    }

    public JsonData ToJson()
    {
        JsonData jd = base.ToJson();
        jd["data"] = snapshotData;
        return jd;
    }
}

public class ViewPointKey : ViewPoint
{
    public float keepTime;
    public float transTime;
    public string subtitle;
    public string subtitleTemplate = string.Empty;

    public ViewPointKey() : base()
    {
        subtitle = string.Empty;
        keepTime = 5.0f;
        transTime = 2.0f;
        subtitleTemplate = string.Empty;
    }

    /// <summary>
    /// subtitle and template are optional and default to empty; keep and time are required, and
    /// time holds the transition length.
    /// </summary>
    public ViewPointKey(JsonData jd)
        : base(jd)
    {
        subtitle = string.Empty;
        if (jd.ContainsKey("subtitle"))
        {
            subtitle = jd["subtitle"].ToString();
        }

        subtitleTemplate = string.Empty;
        if (jd.ContainsKey("template"))
        {
            subtitleTemplate = jd["template"].ToString();
        }

        keepTime = float.Parse(jd["keep"].ToString());
        transTime = float.Parse(jd["time"].ToString());
    }

    public JsonData ToJson()
    {
        JsonData jd = base.ToJson();
        jd["subtitle"] = subtitle;
        jd["keep"] = keepTime;
        jd["time"] = transTime;
        jd["template"] = subtitleTemplate;
        return jd;
    }
}

public class ViewPointAnim : ViewPointBase
{
    public List<ViewPointKey> keys = new List<ViewPointKey>();

    public float animTime;
    public int keyCount;

    /// <summary>
    /// -1 before keys are requested, 0 once keys are in the list; ViewPointAnimButton starts a load
    /// at -1 and only waits at 1.
    /// </summary>
    public int loadState = -1;
	public int loadImgsState = -1;

    protected string subtitleTemplate = string.Empty;

    public ViewPointAnim() : base()
    {
        name = ViewPointAnimManager.Instance.GetAnimName();
        this.dir = Guid.NewGuid().ToString();
        this.showIn3D = true;
        this.imgURL = string.Empty;
    }

    /// <summary>
    /// keys stay empty and loadState stays -1, so the getters return these stored totals.
    /// </summary>
    public ViewPointAnim(JsonData jd)
        : base(jd)
    {
        keyCount = int.Parse(jd["count"].ToString());
        animTime = float.Parse(jd["time"].ToString());

        loadState = -1;
		loadImgsState = -1;
    }

    public JsonData ToJson()
    {
        JsonData jd = base.ToJson();
        // type is written empty; count and time come from the getters, so a loaded animation saves
        // totals recomputed from its keys.
        jd["type"] = string.Empty;
        jd["count"] = GetAnimKeyCount();
        jd["time"] = GetAnimTime();
        return jd;
    }

    public float GetAnimTime()
    {
        // For example, two keys with keep 5 and trans 2 give 14 seconds once loaded.
        if (loadState != 0)
        {
            return animTime;
        }
        float t = 0.0f;
        for (int i = 0; i < keys.Count; i++)
        {
            t += keys[i].keepTime + keys[i].transTime;
        }
        return t;
    }

    public int GetAnimKeyCount()
    {
        if (loadState != 0)
        {
            return keyCount;
        }
        return keys.Count;
    }

    public string GetSubtitleTemplate()
    {
        return subtitleTemplate;
    }

    /// <summary>
    /// Copies the template to every current key; keys added later keep their own value.
    /// </summary>
    public void SetSubtitleTemplate(string template)
    {
        subtitleTemplate = template;
        for (int i = 0; i < keys.Count; i++)
        {
            keys[i].subtitleTemplate = subtitleTemplate;
        }
    }
}
}
