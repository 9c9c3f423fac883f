using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using Dranonor;
using LitJson;
using UnityEngine;
using Xunit;

/// <summary>
/// Viewpoints and their animations, curve, arrow and arrow-data lines, 3D text and way points: the
/// scene objects the start makes for them and the prefab of the 3D text.
/// </summary>
public class ViewPointLineTests
{
    static void AssertNear(Vector3 expected, Vector3 actual, string what)
    {
        Assert.True((expected - actual).magnitude < 1e-3f, what + " is at " + actual + ", expected " + expected);
    }

    /// <summary>The scene the page receives for "GetInfo SceneJson": its only floor plan.</summary>
    static JsonData SavedPlan()
    {
        return SceneModelTests.SavedScene()["objects"]["0"]["plan"]["1"];
    }

    /// <summary>
    /// A viewpoint web server on this machine (a free port): it answers "get" requests for the
    /// scene's files, {"state":true,"content":...}, and 404 for anything else.
    /// </summary>
    static HttpListener ServeViewpoints(string sceneId, Dictionary<string, string> files, out string host)
    {
        string prefix = "/rest/web/application/string/get/" + sceneId + "/";
        return LocalServer.Start(ctx =>
        {
            string path = ctx.Request.Url.AbsolutePath;
            string content = null;
            bool found = path.StartsWith(prefix) && files.TryGetValue(path.Substring(prefix.Length), out content);
            JsonData answer = new JsonData();
            answer["state"] = true;
            answer["content"] = content;
            byte[] body = Encoding.UTF8.GetBytes(found ? answer.ToJson() : string.Empty);
            ctx.Response.StatusCode = found ? 200 : 404;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
        }, out host);
    }

    /// <summary>
    /// The viewer loads the animation list from the viewpoint web server that the settings point at
    /// (a server on this machine). PlaySnapshotAnimByName of a listed animation fetches its keys and
    /// flies the camera to each key's viewpoint in turn; a name the list lacks plays nothing. The
    /// page's ShowPanel opens the viewpoint icons' panel.
    /// </summary>
    [Fact]
    public void AnimationTheViewpointServerListsPlaysThroughItsViewpoints()
    {
        Dictionary<string, string> files = new Dictionary<string, string>();
        files["animlist"] = "[{\"dir\":\"tourkeys\",\"name\":\"Tour\",\"img\":\"\",\"show\":true,\"count\":2,\"time\":0.8}]";
        files["tourkeys"] = "["
            + "{\"dir\":\"k1\",\"name\":\"K1\",\"img\":\"k1.jpg\",\"show\":true,\"keep\":0.2,\"time\":0.2,\"data\":[{\"OrbitCamera\":\"10,5,0,0,0,0,0,0\"}]},"
            + "{\"dir\":\"k2\",\"name\":\"K2\",\"img\":\"k2.jpg\",\"show\":true,\"keep\":0.2,\"time\":0.2,\"data\":[{\"OrbitCamera\":\"0,5,10,1,0,1,0,0\"}]}]";
        string host;
        HttpListener server = ServeViewpoints("vpl", files, out host);
        string oldHost = UserInfo.hostUrl;
        try
        {
            Harness.Start("view", null, "{\"bundle\":\"bundles/lib.json\",\"language\":\"en\",\"hostUrl\":\"" + host + "\",\"sceneId\":\"vpl\"}");
            Assert.True(EngineLoop.RunUntil(() => ViewPointAnimManager.Instance.loadState == 0, 600), "the animation list did not load");
            Assert.Equal("Tour", ViewPointAnimManager.Instance.animList[0].name);

            Harness.Send("SetCommand {\"cmd\":\"ShowPanel\",\"panel\":\"uiviewpointico\",\"shown\":true}");
            Assert.True(ViewPointUI.Instance.preview.activeSelf);

            Harness.Send("SetCommand {\"cmd\":\"PlaySnapshotAnimByName\",\"name\":\"NoSuch\"}");
            Assert.False(SnapshotAnimTools.Instance.IsPlaying());

            Transform cam = OrbitCamera.Instance.transform;
            Harness.Send("SetCommand {\"cmd\":\"PlaySnapshotAnimByName\",\"name\":\"Tour\"}");
            Assert.True(EngineLoop.RunUntil(() => (cam.position - new Vector3(10, 5, 0)).magnitude < 1e-3f, 600), "the camera never reached the first viewpoint");
            Assert.True(EngineLoop.RunUntil(() => !SnapshotAnimTools.Instance.IsPlaying(), 600), "the animation did not end");
            AssertNear(new Vector3(0, 5, 10), cam.position, "the camera");
            AssertNear(new Vector3(1, 0, 1), OrbitCamera.Instance.target.position, "the camera's target");
        }
        finally
        {
            UserInfo.hostUrl = oldHost;
            server.Close();
        }
    }

    /// <summary>The page's path of each saved line in the plan's section, by the line's uid.</summary>
    static Dictionary<string, string> SavedPaths(JsonData plan, string section)
    {
        Dictionary<string, string> paths = new Dictionary<string, string>();
        if (plan.ContainsKey(section))
        {
            foreach (KeyValuePair<string, JsonData> line in plan[section].Inst_Object)
            {
                paths[line.Value["uid"].ToString()] = line.Value["path"].ToJson();
            }
        }
        return paths;
    }

    /// <summary>
    /// Two curve lines through placements: the first through box0, box1 and box2 (an id that
    /// names no object is skipped), the second from a point of its own through box2 and box0.
    /// Destroying the first takes it out of the scene; destroying it again is only logged.
    /// </summary>
    [Fact]
    public void TwoCurveLinesThroughPlacementsAreMadeAndOneDestroyed()
    {
        Harness.Start("view");
        Harness.Send("SetCommand [{\"cmd\":\"CreatePlacement\",\"id\":\"box1\",\"uid\":\"box1\",\"bundleId\":\"P1\",\"pos\":[6,0,3]},"
            + "{\"cmd\":\"CreatePlacement\",\"id\":\"box2\",\"uid\":\"box2\",\"bundleId\":\"P1\",\"pos\":[6,0,8]}]");

        Harness.Send("SetCommand {\"cmd\":\"CreateCurveLine\",\"uid\":\"route1\",\"objectPath\":[\"box0\",\"box1\",\"nosuch\",\"box2\"]}");
        Harness.Send("SetCommand {\"cmd\":\"CreateCurveLine\",\"uid\":\"route2\",\"vertices\":[\"0 0 0\"],\"objectPath\":[\"box2\",\"box0\"]}");
        Dictionary<string, string> paths = SavedPaths(SavedPlan(), "curveLines");
        Assert.Equal("[\"2 0 3\",\"6 0 3\",\"6 0 8\"]", paths["route1"]);
        Assert.Equal("[\"0 0 0\",\"6 0 8\",\"2 0 3\"]", paths["route2"]);

        Harness.Send("SetCommand {\"cmd\":\"DestoryCurveLine\",\"uid\":\"route1\"}");
        Harness.Send("SetCommand {\"cmd\":\"DestoryCurveLine\",\"uid\":\"route1\"}");
        Assert.Equal(new[] { "route2" }, SavedPaths(SavedPlan(), "curveLines").Keys);
    }

    /// <summary>
    /// On a machine whose decimal separator is a comma, a scene's curve line keeps the points of
    /// its path as written ("1.5 0 2.25"), and the saved scene gives them back in the same form.
    /// </summary>
    [Fact]
    public void CurveLinePathReadsTheSameOnAMachineWithADecimalComma()
    {
        string scene = Path.Combine(Path.GetTempPath(), "vpl-tests-comma-" + Guid.NewGuid().ToString("N") + ".json");
        string text = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "linemenu_scene.json"));
        File.WriteAllText(scene, text.Replace("\"3 0 4\"", "\"1.5 0 2.25\""));
        CultureInfo old = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Harness.Start("edit", scene);

            Assert.Equal(new Vector3(1.5f, 0, 2.25f), ObjectManager.Instance.FindObject<CurveLine>("cl1").Vertices[2]);
            Assert.Equal("[\"0 0 0\",\"3 0 0\",\"1.5 0 2.25\"]", SavedPlan()["curveLines"]["cl1"]["path"].ToJson());
        }
        finally
        {
            CultureInfo.CurrentCulture = old;
            File.Delete(scene);
        }
    }

    /// <summary>
    /// CreateCurveLineForBuilding draws an arrow line through the placements of each group; two
    /// groups give two arrow lines with the page's width and colour. A group id already in use
    /// makes nothing.
    /// </summary>
    [Fact]
    public void ArrowLinesThroughPlacementsAreMadeOncePerGroup()
    {
        Harness.Start("view");
        Harness.Send("SetCommand {\"cmd\":\"CreatePlacement\",\"id\":\"box1\",\"uid\":\"box1\",\"bundleId\":\"P1\",\"pos\":[6,0,3]}");

        Harness.Send("SetCommand {\"cmd\":\"CreateCurveLineForBuilding\",\"uid\":\"go\",\"objectPath\":[\"box0\",\"box1\"],\"width\":\"0.3\",\"color\":[1,0,0]}");
        Harness.Send("SetCommand {\"cmd\":\"CreateCurveLineForBuilding\",\"uid\":\"back\",\"objectPath\":[\"box1\",\"box0\"]}");
        Harness.Send("SetCommand {\"cmd\":\"CreateCurveLineForBuilding\",\"uid\":\"go\",\"objectPath\":[\"box1\",\"box0\"]}");

        JsonData plan = SavedPlan();
        Dictionary<string, string> paths = SavedPaths(plan, "arrowLines");
        Assert.Equal(2, paths.Count);
        Assert.Equal("[\"2 0 3\",\"6 0 3\"]", paths["go_0"]);
        Assert.Equal("[\"6 0 3\",\"2 0 3\"]", paths["back_0"]);
        JsonData go = plan["arrowLines"][UserObjectManager.Instance.FindObject("go_0").ID];
        Assert.Equal("0.3", go["wd"].ToString());
        Assert.Equal("1,0,0,1", go["col"].ToString());
    }

    /// <summary>
    /// A scene's two arrow-data lines load with their points: a point's own uid is kept, the others
    /// are numbered after their line, and saving gives the points back where they were.
    /// </summary>
    [Fact]
    public void ArrowDataLinesLoadWithTheirPoints()
    {
        Harness.Start("edit", "vpl_scene.json");

        ArrowDataLine d1 = (ArrowDataLine)UserObjectManager.Instance.FindObject("d1");
        ArrowDataLine d2 = (ArrowDataLine)UserObjectManager.Instance.FindObject("d2");
        Assert.Equal(new[] { new Vector3(0, 0, 0), new Vector3(3, 0, 0), new Vector3(3, 0, 4) }, d1.Vertices);
        Assert.Equal(new[] { new Vector3(5, 0, 0), new Vector3(5, 0, 5) }, d2.Vertices);
        AssertNear(new Vector3(3, 0, 0), UserObjectManager.Instance.FindObject("d1start").transform.position, "d1start");
        AssertNear(new Vector3(3, 0, 4), UserObjectManager.Instance.FindObject("d1_1").transform.position, "d1_1");
        AssertNear(new Vector3(5, 0, 5), UserObjectManager.Instance.FindObject("d2_1").transform.position, "d2_1");

        JsonData saved = SavedPlan()["arrowDataLines"];
        Assert.Equal("[{\"id\":\"10\",\"pos\":\"5,0,0\"},{\"id\":\"11\",\"pos\":\"5,0,5\"}]", saved["9"]["points"].ToJson());
        Assert.Equal("d1start", saved["5"]["points"][1]["uid"].ToString());
    }

    /// <summary>
    /// Two 3D texts are made on the floor plan; one's text, colour and font size change (a size
    /// over 90 is held at 90), the other moves by an offset, then the first is destroyed.
    /// </summary>
    [Fact]
    public void Text3DIsMadeChangedMovedAndDestroyed()
    {
        Harness.Start("edit", "scene.json");
        Harness.Send("SetCommand {\"cmd\":\"CreateText3D\",\"id\":\"t1\",\"pID\":\"1\",\"pos\":\"1,0,2\"}");
        Harness.Send("SetCommand {\"cmd\":\"CreateText3D\",\"id\":\"t2\",\"pID\":\"1\",\"pos\":\"4,0,5\"}");

        Harness.Send("SetCommand {\"cmd\":\"ChangeTextParam\",\"id\":\"t1\",\"oParam\":{},\"nParam\":{\"cont\":\"Hello\",\"fontsize\":\"120\",\"col\":\"1,0,0,1\"}}");
        Harness.Send("SetCommand {\"cmd\":\"Move3DText\",\"id\":\"t2\",\"offset\":\"1,0,-1\"}");
        JsonData texts = SavedPlan()["text3Ds"];
        Assert.Equal("Hello", texts["t1"]["text"].ToString());
        Assert.Equal("90", texts["t1"]["font"].ToString());
        Assert.Equal("1 0 0 1", texts["t1"]["col"].ToString());
        Assert.Equal("5,2.9,4", texts["t2"]["pos"].ToString());

        Harness.Send("SetCommand {\"cmd\":\"DestoryText3D\",\"id\":\"t1\",\"mem\":{\"id\":\"t1\",\"pID\":\"1\",\"pos\":\"1,0,2\",\"susp\":2.9}}");
        Assert.Equal(new[] { "t2" }, SavedPlan()["text3Ds"].Keys);
    }

    /// <summary>
    /// In the editor's way-point state, two way points are made and linked as the state makes
    /// them (CmdCreateWayPoint); they stay where they were put, their edge is drawn, and the scene
    /// saves them there.
    /// </summary>
    [Fact]
    public void WayPointsMadeInTheEditorKeepTheirPositions()
    {
        Harness.Start("edit", "scene.json");
        StateManager.Instance.ChangeState("EditWayPointState", 0);
        EngineLoop.RunFrames(2);

        CmdCreateWayPoint first = new CmdCreateWayPoint("wpA", new Vector3(1, 0, 1), null, null, FloorPlan.current);
        CommandManager.Instance.Execute(first);
        CmdCreateWayPoint second = new CmdCreateWayPoint("wpB", new Vector3(4, 0, 6), first.GetResult(), null, FloorPlan.current);
        CommandManager.Instance.Execute(second);
        EngineLoop.RunFrames(10);

        AssertNear(new Vector3(1, 0, 1), first.GetResult().transform.position, "wpA");
        AssertNear(new Vector3(4, 0, 6), second.GetResult().transform.position, "wpB");
        LineRenderer edge = first.GetResult().GetComponent<LineRenderer>();
        Assert.Equal(2, edge.positionCount);
        AssertNear(new Vector3(4, 1, 6), edge.GetPosition(1), "wpA's edge end");

        JsonData saved = SavedPlan()["wayPoints"];
        Assert.Equal("1,0,1", saved[first.GetResult().ID]["pos"].ToString());
        Assert.Equal("4,0,6", saved[second.GetResult().ID]["pos"].ToString());
    }

    /// <summary>
    /// A scene's way points, with an edge from wpA to wpB, load at their places in the editor
    /// and the viewer, keep their links, and draw the edge when shown.
    /// </summary>
    [Theory]
    [InlineData("edit")]
    [InlineData("view")]
    public void SavedWayPointsLoadAtTheirPlacesWithTheirEdge(string mode)
    {
        Harness.Start(mode, "vpl_scene.json");

        WayPoint a = ObjectManager.Instance.FindObject<WayPoint>("12");
        WayPoint b = ObjectManager.Instance.FindObject<WayPoint>("13");
        AssertNear(new Vector3(1, 0, 1), a.transform.position, "wpA");
        AssertNear(new Vector3(4, 0, 6), b.transform.position, "wpB");
        Assert.Equal(new[] { "13" }, a.outPts);
        Assert.Equal(new[] { "12" }, b.inPts);

        WayPointManager.Instance.ShowWayPoint(true);
        LineRenderer edge = a.GetComponent<LineRenderer>();
        Assert.Equal(2, edge.positionCount);
        AssertNear(new Vector3(1, 1, 1), edge.GetPosition(0), "the edge's start");
        AssertNear(new Vector3(4, 1, 6), edge.GetPosition(1), "the edge's end");
    }
}
