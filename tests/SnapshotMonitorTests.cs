using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Dranonor;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The viewer's snapshots (the level, the building and the camera modules), a bundle's colour,
/// monitoring items fed by live data, and the key-value panel.
/// </summary>
public class SnapshotMonitorTests
{
    static string DataFile(string name)
    {
        return Path.Combine(AppContext.BaseDirectory, "data", name);
    }

    static void PlaceCamera(Vector3 pos, Vector3 target)
    {
        OrbitCamera.Instance.FlyTo(pos, target, 0f, null);
    }

    static void AssertRecovered(BaseObject level, Vector3 camera)
    {
        Assert.True(EngineLoop.RunUntil(() => SnapshotManager.Instance.IsRecoverOk(), 600), "the snapshot did not finish recovering");
        Assert.Same(level, LevelManager.Instance.CurBaseObj);
        Vector3 at = OrbitCamera.Instance.transform.position;
        Assert.True((at - camera).magnitude < 1e-3f, "the camera is at " + at + ", expected " + camera);
    }

    /// <summary>
    /// Two snapshots, one of the world and one inside a floor plan, each at its own camera place,
    /// come back by name, by data and by JSON: the level and the camera both return. An empty
    /// snapshot changes nothing.
    /// </summary>
    [Fact]
    public void SnapshotsOfTwoLevelsRecoverByNameDataAndJson()
    {
        Harness.Start("view", DataFile("scene_rooms.json"));
        BaseObject world = World.current;
        BaseObject plan = ObjectManager.Instance.FindObject("fp1");
        Vector3 outside = new Vector3(30, 20, -30);
        Vector3 inside = new Vector3(12, 6, -1);

        PlaceCamera(outside, Vector3.zero);
        Harness.Send("SetCommand {\"cmd\":\"Snapshot\",\"name\":\"outside\"}");
        Harness.Send("SetCommand {\"cmd\":\"ChangeObjectLevel\",\"id\":\"fp1\"}");
        Assert.Same(plan, LevelManager.Instance.CurBaseObj);
        PlaceCamera(inside, new Vector3(12, 0, -2));
        Harness.Send("SetCommand {\"cmd\":\"Snapshot\",\"name\":\"inside\"}");

        Harness.Send("SetCommand {\"cmd\":\"SnapshotRecoverByName\",\"name\":\"outside\"}");
        AssertRecovered(world, outside);

        string insideData = SnapshotManager.Instance.snapshotLib["inside"]["data"].ToJson();
        Harness.Send("SetCommand {\"cmd\":\"SnapshotRecoverByData\",\"data\":" + insideData + "}");
        AssertRecovered(plan, inside);

        Harness.Send("SetCommand {\"cmd\":\"SnapshotRecoverByJson\",\"json\":[]}");
        AssertRecovered(plan, inside);

        JsonData byJson = new JsonData();
        byJson["cmd"] = "SnapshotRecoverByJson";
        byJson["json"] = SnapshotManager.Instance.snapshotLib["outside"]["data"].ToJson();
        Harness.Send("SetCommand " + byJson.ToJson());
        AssertRecovered(world, outside);
    }

    /// <summary>
    /// The viewer's settings with a bundle library of two models with art (P1 and P2, a mesh with
    /// one material each, the stand-in's zip form), written to a new folder.
    /// </summary>
    static JsonData SettingsWithTwoModels()
    {
        string dir = Path.Combine(AppContext.BaseDirectory, "snapmon", Guid.NewGuid().ToString("N"));
        foreach (string id in new[] { "P1", "P2" })
        {
            string file = Path.Combine(dir, "model", id, "1", "unity_pc.bundle");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (ZipArchive zip = ZipFile.Open(file, ZipArchiveMode.Create))
            {
                BundleTests.AddEntry(zip, "box.obj", "v 0 0 0\nv 1 0 0\nv 1 1 0\nusemtl paint\nf 1 2 3\n");
                BundleTests.AddEntry(zip, "paint.mat", "shader=Standard\n_Color=0.2,0.4,0.6,1\n");
            }
        }
        string lib = Path.Combine(dir, "lib.json");
        File.WriteAllText(lib, "{\"success\":true,\"data\":{\"industry\":[{\"title\":\"Test\",\"children\":[{\"title\":\"Models\",\"children\":["
            + "{\"id\":\"P1\",\"type\":\"Placement\",\"title\":\"Box\",\"version\":\"1\"},"
            + "{\"id\":\"P2\",\"type\":\"Placement\",\"title\":\"Tank\",\"version\":\"1\"}]}]}]}}");
        JsonData settings = JsonMapper.ToObject(File.ReadAllText(DataFile("settings.json")));
        settings["bundle"] = lib;
        return settings;
    }

    static Placement PlacementOf(string uid)
    {
        return (Placement)UserObjectManager.Instance.FindObject(uid);
    }

    static Color ModelColor(string uid)
    {
        return PlacementOf(uid).transform.Find("RealObject").GetComponentInChildren<Renderer>(true).sharedMaterials[0].color;
    }

    /// <summary>
    /// Recolouring bundle P1 gives both its placements the colour and leaves P2's placement as
    /// it was, and the scene saves the new material of P1's placements only. A bundle that no
    /// placement has changes nothing.
    /// </summary>
    [Fact]
    public void ChangeBundleColorRecoloursEveryPlacementOfTheBundleOnly()
    {
        Harness.Start("edit", DataFile("snapmon_scene.json"), SettingsWithTwoModels().ToJson());
        Assert.True(EngineLoop.RunUntil(() => new[] { "a1", "a2", "b1" }.All(uid => PlacementOf(uid).transform.Find("RealObject") != null), BundleTests.LoadFrames),
            "the models did not load");
        Color paint = new Color(0.2f, 0.4f, 0.6f, 1f);

        Harness.Send("SetCommand {\"cmd\":\"ChangeBundleColor\",\"bid\":\"P9\",\"color\":\"1,0,0,1\"}");
        Assert.Equal(paint, ModelColor("a1"));

        Harness.Send("SetCommand {\"cmd\":\"ChangeBundleColor\",\"bid\":\"P1\",\"color\":\"1,0,0,1\"}");
        Assert.Equal(Color.red, ModelColor("a1"));
        Assert.Equal(Color.red, ModelColor("a2"));
        Assert.Equal(paint, ModelColor("b1"));

        JsonData plcs = SceneModelTests.SavedScene()["objects"]["0"]["plan"]["1"]["plcs"];
        Assert.True(plcs["a1"].ContainsKey("mats") && plcs["a2"].ContainsKey("mats"));
        Assert.False(plcs["b1"].ContainsKey("mats"));
    }

    /// <summary>
    /// Two placements, one found by user id and one by id, take their monitoring items (saved
    /// with the scene), and values published to the viewer's broker land in their monitor data.
    /// An unknown user id changes nothing.
    /// </summary>
    [Fact]
    public void AddMonitoringObjectGivesTwoPlacementsItemsThatTheBrokersDataFills()
    {
        WebServerTests.RequireBroker();
        string topic = "snapmon-" + Guid.NewGuid().ToString("N");
        JsonData settings = SettingsWithTwoModels();
        settings["sceneId"] = topic;
        settings["mqEnable"] = true;
        settings["mqtt"] = WebServerTests.BrokerHost;
        settings["mqPort"] = WebServerTests.BrokerPort;
        try
        {
            Harness.Start("view", DataFile("snapmon_scene.json"), settings.ToJson());
            Harness.Send("SetCommand [{\"cmd\":\"AddMonitoringObject\",\"uid\":\"a1\",\"monitoringItems\":\"temp,humidity\"},"
                + "{\"cmd\":\"AddMonitoringObject\",\"id\":\"b1\",\"monitoringItems\":\"level\"},"
                + "{\"cmd\":\"AddMonitoringObject\",\"uid\":\"nosuch\",\"monitoringItems\":\"temp\"}]");

            MonitorData a1 = PlacementOf("a1").GetMonitorData();
            MonitorData b1 = PlacementOf("b1").GetMonitorData();
            Assert.Equal(new[] { "humidity", "temp" }, a1.Items.OrderBy(i => i));
            Assert.Equal(new[] { "level" }, b1.Items);
            Assert.Null(PlacementOf("a2").GetMonitorData());
            JsonData plcs = SceneModelTests.SavedScene()["objects"]["0"]["plan"]["1"]["plcs"];
            Assert.Equal("[\"level\"]", plcs["b1"]["monitor"]["items"].ToJson());

            WebServerTests.Publish(topic, "{\"type\":\"temp\",\"objectid\":\"a1\",\"data\":21.5}");
            WebServerTests.Publish(topic, "{\"type\":\"level\",\"objectid\":\"b1\",\"data\":3}");
            Assert.True(WebServerTests.RunFramesUntil(() => a1.RealTimeData.ContainsKey("temp") && b1.RealTimeData.ContainsKey("level")),
                "the broker's values did not reach the monitors");
            Assert.Equal("21.5", a1.RealTimeData["temp"]);
            Assert.Equal("3", b1.RealTimeData["level"]);
        }
        finally
        {
            if (QuameLor.WebServer.Instance != null) QuameLor.WebServer.Instance.Disconnect();
            UserInfo.mqEnable = false;
            UserInfo.mqtt = string.Empty;
            UserInfo.mqPort = 1883;
        }
    }

    /// <summary>The panel's title and its shown rows as "key=value".</summary>
    static string KeyValueShown()
    {
        Transform panel = KeyValuePanel.Instance.transform;
        Text[] rows = panel.Find("Items").GetComponentsInChildren<Text>(false);
        string shown = panel.Find("Title").GetComponent<Text>().text;
        for (int i = 0; i + 1 < rows.Length; i += 2)
        {
            shown += " " + rows[i].text + "=" + rows[i + 1].text;
        }
        return shown;
    }

    /// <summary>
    /// The viewer's key-value panel starts hidden; ShowKeyValuePanel shows the object's property
    /// under its user id, a second object's in place of the first, and an unknown object changes
    /// nothing; HideKeyValuePanel hides it.
    /// </summary>
    [Fact]
    public void ShowKeyValuePanelShowsAnObjectsPropertiesAndHideKeyValuePanelHidesThem()
    {
        Harness.Start("view", DataFile("snapmon_scene.json"), SettingsWithTwoModels().ToJson());
        Assert.False(KeyValuePanel.Instance.gameObject.activeSelf);

        Harness.Send("SetCommand {\"cmd\":\"ShowKeyValuePanel\",\"uid\":\"a1\",\"path\":\"PropertyDict\"}");
        Assert.True(KeyValuePanel.Instance.gameObject.activeSelf);
        Assert.Equal("a1 model=KSB-50 floor=2", KeyValueShown());

        Harness.Send("SetCommand {\"cmd\":\"ShowKeyValuePanel\",\"uid\":\"b1\",\"path\":\"PropertyDict\"}");
        Harness.Send("SetCommand {\"cmd\":\"ShowKeyValuePanel\",\"uid\":\"nosuch\",\"path\":\"PropertyDict\"}");
        Assert.Equal("b1 volume=3000", KeyValueShown());

        Harness.Send("SetCommand {\"cmd\":\"HideKeyValuePanel\"}");
        Assert.False(KeyValuePanel.Instance.gameObject.activeSelf);
    }
}
