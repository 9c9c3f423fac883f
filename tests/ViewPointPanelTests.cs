using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Dranonor;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The viewer's viewpoint panels (the start's ViewPointUI prefab) over a viewpoint web server on this
/// machine that the settings point at: the viewpoint list, the animation list, an animation's key list
/// and the preview bar, worked through their own buttons and fields.
/// </summary>
public class ViewPointPanelTests
{
    const string SceneId = "vpp";

    /// <summary>
    /// The viewpoint web server's side: it keeps the scene's files (get, add, remove), names each uploaded
    /// screenshot (shot1.jpg, ...) and answers screenshot deletes; screenshots themselves are not served.
    /// </summary>
    static HttpListener Serve(ConcurrentDictionary<string, string> files, out string host)
    {
        int shots = 0;
        return LocalServer.Start(ctx =>
        {
            string path = ctx.Request.Url.AbsolutePath, prefix = "/rest/web/application/string/";
            string name = path.Substring(path.LastIndexOf('/') + 1);
            JsonData answer = new JsonData();
            answer["state"] = true;
            answer["content"] = string.Empty;
            bool found = true;
            if (path.StartsWith(prefix + "get/" + SceneId + "/"))
            {
                string content;
                found = files.TryGetValue(name, out content);
                answer["content"] = content;
            }
            else if (path.StartsWith(prefix + "remove/" + SceneId + "/")) files.TryRemove(name, out _);
            else if (path == prefix + "add")
            {
                string form = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                JsonData param = JsonMapper.ToObject(WebUtility.UrlDecode(form.Substring(form.IndexOf("param=") + 6)));
                files[param["name"].ToString()] = param["content"].ToString();
            }
            else if (path == "/rest/web/image/savesnapshot/" + SceneId)
            {
                answer["content"] = new JsonData();
                answer["content"]["url"] = "shot" + Interlocked.Increment(ref shots) + ".jpg";
            }
            else found = path.StartsWith("/rest/web/image/deletesnapshot/" + SceneId + "/");
            byte[] body = Encoding.UTF8.GetBytes(found ? answer.ToJson() : string.Empty);
            ctx.Response.StatusCode = found ? 200 : 404;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
        }, out host);
    }

    /// <summary>
    /// The scene's saved files: two viewpoints and their data, two animations (Tour shown in 3D, Walk not)
    /// and Tour's two keys.
    /// </summary>
    static ConcurrentDictionary<string, string> SavedFiles()
    {
        ConcurrentDictionary<string, string> files = new ConcurrentDictionary<string, string>();
        files["viewlist"] = "[{\"dir\":\"v1\",\"name\":\"View1\",\"img\":\"v1.jpg\",\"show\":true},"
            + "{\"dir\":\"v2\",\"name\":\"View2\",\"img\":\"v2.jpg\",\"show\":true}]";
        files["v1"] = "{\"dir\":\"v1\",\"name\":\"View1\",\"img\":\"v1.jpg\",\"show\":true,\"data\":[]}";
        files["v2"] = "{\"dir\":\"v2\",\"name\":\"View2\",\"img\":\"v2.jpg\",\"show\":true,\"data\":[]}";
        files["animlist"] = "[{\"dir\":\"tour\",\"name\":\"Tour\",\"img\":\"\",\"show\":true,\"count\":2,\"time\":14},"
            + "{\"dir\":\"walk\",\"name\":\"Walk\",\"img\":\"\",\"show\":false,\"count\":0,\"time\":0}]";
        files["tour"] = "[{\"dir\":\"k1\",\"name\":\"K1\",\"img\":\"k1.jpg\",\"show\":true,\"keep\":5,\"time\":2,\"data\":[]},"
            + "{\"dir\":\"k2\",\"name\":\"K2\",\"img\":\"k2.jpg\",\"show\":true,\"keep\":5,\"time\":2,\"data\":[]}]";
        return files;
    }

    /// <summary>
    /// Starts the viewer on the server, then runs the job with the viewpoint panels open (the page's
    /// ShowPanel).
    /// </summary>
    static void OnServer(ConcurrentDictionary<string, string> files, System.Action job)
    {
        string host;
        HttpListener server = Serve(files, out host);
        string oldHost = UserInfo.hostUrl;
        try
        {
            Harness.Start("view", null, "{\"bundle\":\"bundles/lib.json\",\"language\":\"en\",\"hostUrl\":\"" + host + "\",\"sceneId\":\"" + SceneId + "\"}");
            Assert.True(EngineLoop.RunUntil(() => ViewPointAnimManager.Instance.loadState == 0, 600), "the animation list did not load");
            Harness.Send("SetCommand {\"cmd\":\"ShowPanel\",\"panel\":\"viewpointpanel\",\"shown\":true}");
            job();
        }
        finally
        {
            UserInfo.hostUrl = oldHost;
            server.Close();
        }
    }

    /// <summary>As OnServer, and asserts that nothing logged an error.</summary>
    static void WithPanels(ConcurrentDictionary<string, string> files, System.Action job)
    {
        Harness.NoErrorsWhile(() => OnServer(files, job));
    }

    /// <summary>Runs frames until the condition holds (the server's answers have come), for at most five seconds.</summary>
    static void Until(System.Func<bool> condition, string what)
    {
        Assert.True(WebServerTests.RunFramesUntil(condition), what);
    }

    static GameObject Find(string path)
    {
        return ViewPointUI.Instance.transform.Find(path).gameObject;
    }

    /// <summary>The rows of a list: each one's number and, from field, its text.</summary>
    static string[] Rows(string panel, string field)
    {
        Transform items = ViewPointUI.Instance.transform.Find("viewUI/" + panel + "/scroll/Items");
        string[] rows = new string[items.childCount];
        for (int i = 0; i < rows.Length; i++)
        {
            Transform row = items.GetChild(i);
            rows[i] = row.Find("idx/lbl_index").GetComponent<Text>().text
                + (field == null ? string.Empty : " " + row.Find(field).GetComponent<InputField>().text);
        }
        return rows;
    }

    /// <summary>The names in a saved list, in order.</summary>
    static string Names(string json)
    {
        JsonData list = JsonMapper.ToObject(json);
        string[] names = new string[list.Count];
        for (int i = 0; i < names.Length; i++) names[i] = list[i]["name"].ToString();
        return string.Join(",", names);
    }

    [Fact]
    public void ViewpointPanelListsTheSavedViewpoints()
    {
        WithPanels(SavedFiles(), () =>
        {
            Assert.True(Find("viewUI/viewPoint").activeInHierarchy);
            Until(() => Rows("viewPoint", null).Length == 2, "the viewpoints were not listed");
            Assert.Equal(new[] { "1", "2" }, Rows("viewPoint", null));
            Assert.Equal(new[] { "View1", "View2" }, ViewPointManager.Instance.viewList.ConvertAll(v => v.name));
        });
    }

    /// <summary>
    /// The panel's New adds the current view as View3 (its screenshot uploaded, its data and the list
    /// saved), Up moves it before View2, and Delete takes the selected first row away.
    /// </summary>
    [Fact]
    public void AViewpointIsAddedMovedAndDeletedThroughThePanelsButtons()
    {
        ConcurrentDictionary<string, string> files = SavedFiles();
        WithPanels(files, () =>
        {
            Until(() => Rows("viewPoint", null).Length == 2, "the viewpoints were not listed");
            Harness.Click(Find("viewUI/viewPoint/btn_new"));
            Until(() => Names(files["viewlist"]) == "View1,View2,View3", "the new viewpoint's list was not saved");
            JsonData added = JsonMapper.ToObject(files["viewlist"])[2];
            Assert.Equal("shot1.jpg", added["img"].ToString());
            Assert.True(files.ContainsKey(added["dir"].ToString()), "the new viewpoint's data was not saved");

            Harness.Click(Find("viewUI/viewPoint/btn_up"));
            Until(() => Names(files["viewlist"]) == "View1,View3,View2", "the moved viewpoint's list was not saved");

            Harness.Click(Find("viewUI/viewPoint/scroll/Items").transform.GetChild(0).Find("btn_apply").gameObject);
            Harness.Click(Find("viewUI/viewPoint/btn_del"));
            Until(() => !files.ContainsKey("v1"), "View1's data was not removed");
            Assert.Equal("View3,View2", Names(files["viewlist"]));
            Assert.Equal(new[] { "1", "2" }, Rows("viewPoint", null));
        });
    }

    /// <summary>The animation tab lists both animations; Rename and the name field rename the selected one.</summary>
    [Fact]
    public void AnimationPanelListsTwoAnimationsAndOneIsRenamed()
    {
        ConcurrentDictionary<string, string> files = SavedFiles();
        WithPanels(files, () =>
        {
            Harness.Click(Find("viewUI/tgl_anim"));
            Assert.False(Find("viewUI/viewPoint").activeSelf);
            Until(() => Rows("viewAnim", "txt_name").Length == 2, "the animations were not listed");
            Assert.Equal(new[] { "1 Tour", "2 Walk" }, Rows("viewAnim", "txt_name"));

            Harness.Click(Find("viewUI/viewAnim/btn_rename"));
            Harness.Type(Find("viewUI/viewAnim/scroll/Items").transform.GetChild(0).Find("txt_name").GetComponent<InputField>(), "Grand tour");
            Until(() => Names(files["animlist"]) == "Grand tour,Walk", "the renamed animation's list was not saved");
        });
    }

    /// <summary>
    /// Edit opens the selected animation's keys in the key panel; a key's keep time typed in its row is saved
    /// with the keys, and the animation's time with the list.
    /// </summary>
    [Fact]
    public void AKeyIsEditedInTheKeyPanel()
    {
        ConcurrentDictionary<string, string> files = SavedFiles();
        WithPanels(files, () =>
        {
            Harness.Click(Find("viewUI/tgl_anim"));
            Until(() => Rows("viewAnim", null).Length == 2, "the animations were not listed");
            Harness.Click(Find("viewUI/viewAnim/btn_edit"));
            Assert.False(Find("viewUI/viewAnim").activeSelf);
            Until(() => Rows("viewKey", null).Length == 2, "the keys were not listed");
            Assert.Equal(new[] { "1 5", "2 5" }, Rows("viewKey", "txt_keepTime"));

            Harness.Type(Find("viewUI/viewKey/scroll/Items").transform.GetChild(1).Find("txt_keepTime").GetComponent<InputField>(), "3");
            Until(() => JsonMapper.ToObject(files["tour"])[1]["keep"].ToString() == "3", "the keys were not saved");
            Assert.Equal("12", JsonMapper.ToObject(files["animlist"])[0]["time"].ToString());
        });
    }

    /// <summary>Two viewpoints, Front and Top, whose list entries name their own data files; a third one's file is missing.</summary>
    static ConcurrentDictionary<string, string> FrontAndTop(bool withMissing)
    {
        ConcurrentDictionary<string, string> files = new ConcurrentDictionary<string, string>();
        files["viewlist"] = "[{\"dir\":\"va\",\"name\":\"Front\",\"img\":\"\",\"show\":true},{\"dir\":\"vb\",\"name\":\"Top\",\"img\":\"\",\"show\":true}"
            + (withMissing ? ",{\"dir\":\"vc\",\"name\":\"Gone\",\"img\":\"\",\"show\":true}]" : "]");
        files["va"] = "{\"dir\":\"va\",\"name\":\"Front\",\"img\":\"\",\"show\":true,\"data\":[{\"OrbitCamera\":\"3,4,5,0,0,0,0,0\"}]}";
        files["vb"] = "{\"dir\":\"vb\",\"name\":\"Top\",\"img\":\"\",\"show\":true,\"data\":[{\"OrbitCamera\":\"0,30,0,0,0,0,0,0\"}]}";
        files["animlist"] = "[]";
        return files;
    }

    static bool CameraAt(Vector3 at)
    {
        return (OrbitCamera.Instance.transform.position - at).magnitude < 1e-3f;
    }

    /// <summary>A listed viewpoint's apply button turns the camera to Front, the preview bar's item of Top to Top.</summary>
    [Fact]
    public void AListedViewpointIsAppliedFromTheListAndThePreviewBar()
    {
        WithPanels(FrontAndTop(false), () =>
        {
            Until(() => Rows("viewPoint", null).Length == 2, "the viewpoints were not listed");
            Until(() => ViewPointManager.Instance.viewList.TrueForAll(v => v.loaded), "the viewpoints' data did not load");
            Harness.Click(Find("viewUI/viewPoint/scroll/Items").transform.GetChild(0).Find("btn_apply").gameObject);
            Assert.True(EngineLoop.RunUntil(() => CameraAt(new Vector3(3, 4, 5)), 600), "the camera did not turn to Front");

            Harness.Send("SetCommand {\"cmd\":\"ShowPanel\",\"panel\":\"uiviewpointico\",\"shown\":true}");
            Until(() => Find("preview/Items").transform.childCount == 2, "the preview bar was not filled");
            Harness.Click(Find("preview/Items").transform.GetChild(1).gameObject);
            Assert.True(EngineLoop.RunUntil(() => CameraAt(new Vector3(0, 30, 0)), 600), "the camera did not turn to Top");
        });
    }

    /// <summary>A listed viewpoint whose data file the server lacks logs the error, and applying it leaves the camera.</summary>
    [Fact]
    public void AViewpointWithoutItsDataFileLeavesTheCamera()
    {
        List<string> errors = new List<string>();
        Application.LogCallback onLog = (message, stack, type) => { if (type == LogType.Error) errors.Add(message); };
        Application.logMessageReceived += onLog;
        try
        {
            OnServer(FrontAndTop(true), () =>
            {
                Until(() => Rows("viewPoint", null).Length == 3 && errors.Count == 1, "the missing data file was not reported");
                Vector3 before = OrbitCamera.Instance.transform.position;
                Harness.Click(Find("viewUI/viewPoint/scroll/Items").transform.GetChild(2).Find("btn_apply").gameObject);
                EngineLoop.RunFrames(30);
                Assert.True(CameraAt(before), "the camera moved");
                Assert.Single(errors);
            });
        }
        finally
        {
            Application.logMessageReceived -= onLog;
        }
    }

    /// <summary>The preview bar holds an item for each viewpoint and for each animation shown in 3D.</summary>
    [Fact]
    public void ThePreviewListsTheViewpoints()
    {
        WithPanels(SavedFiles(), () =>
        {
            Harness.Send("SetCommand {\"cmd\":\"ShowPanel\",\"panel\":\"uiviewpointico\",\"shown\":true}");
            Transform items = Find("preview/Items").transform;
            Until(() => items.childCount == 3, "the preview bar was not filled");
            Assert.Equal("ViewPreviewBtn(Clone)", items.GetChild(0).name);
            Assert.Equal("ViewPreviewBtn(Clone)", items.GetChild(1).name);
            Assert.Equal("AnimPreviewBtn(Clone)", items.GetChild(2).name);
        });
    }
}
