using System;
using System.Collections.Generic;
using System.IO;
using Dranonor;
using GallaTo;
using UnityEngine;
using Xunit;

/// <summary>
/// Scenes opened one after another, the page's base map and the page's settings: the viewer opens
/// three scenes in a row, a base-map image shows on the current floor at its size, and SetSceneSaved
/// keeps the bundle library's address for the next scene.
/// </summary>
public class SceneSwitchTests : IDisposable
{
    // Two placements: one of the library's entry, one of a bundle the library lacks.
    const string SceneWithAMissingBundle = "{\"version\":\"0.3.6\",\"baseObjIdx\":2,\"bLib\":\"mmd\",\"objects\":{\"0\":{\"name\":\"World\",\"clsId\":0," +
        "\"plan\":{\"1\":{\"name\":\"FloorPlan\",\"clsId\":2,\"plcs\":{" +
        "\"a1\":{\"name\":\"Object\",\"clsId\":3,\"uid\":\"a1\",\"pos\":\"1,0,1\",\"bIdx\":\"0\"}," +
        "\"a2\":{\"name\":\"Object\",\"clsId\":3,\"uid\":\"a2\",\"pos\":\"4,0,1\",\"bIdx\":\"1\"}}}}}}," +
        "\"bIdList\":[[\"P1\",\"1\",\"Box\",\"0,0,0\",\"Placement\"],[\"P9\",\"1\",\"Gone\",\"0,0,0\",\"Placement\"]],\"simplify\":\"true\"}";

    // Two placements of the library's entry P1.
    const string SceneWithTwoBoxes = "{\"version\":\"0.3.6\",\"baseObjIdx\":2,\"bLib\":\"mmd\",\"objects\":{\"0\":{\"name\":\"World\",\"clsId\":0," +
        "\"plan\":{\"1\":{\"name\":\"FloorPlan\",\"clsId\":2,\"plcs\":{" +
        "\"b1\":{\"name\":\"Object\",\"clsId\":3,\"uid\":\"b1\",\"pos\":\"1,0,1\",\"bIdx\":\"0\"}," +
        "\"b2\":{\"name\":\"Object\",\"clsId\":3,\"uid\":\"b2\",\"pos\":\"4,0,1\",\"bIdx\":\"0\"}}}}}}," +
        "\"bIdList\":[[\"P1\",\"1\",\"Box\",\"0,0,0\",\"Placement\"]],\"simplify\":\"true\"}";

    // The world units of one pixel of a base-map image.
    const float MetresPerPixel = 0.013215547f;

    readonly List<string> exceptions = new List<string>();

    public SceneSwitchTests()
    {
        Application.logMessageReceived += Collect;
    }

    public void Dispose()
    {
        Application.logMessageReceived -= Collect;
    }

    void Collect(string message, string stack, LogType type)
    {
        if (type == LogType.Exception) exceptions.Add(message + "\n" + stack);
    }

    /// <summary>Starts the app (the last test's objects go) and forgets what was logged so far.</summary>
    void Start(string mode, string sceneFile = null)
    {
        Harness.Start(mode, sceneFile);
        exceptions.Clear();
    }

    void AssertNoException()
    {
        Assert.True(exceptions.Count == 0, exceptions.Count + " exception(s) logged, first: " + (exceptions.Count > 0 ? exceptions[0] : string.Empty));
    }

    static string DataFile(string name)
    {
        return Path.Combine(AppContext.BaseDirectory, "data", name);
    }

    static bool WaitForApp()
    {
        return EngineLoop.RunUntil(() => BaseApp.Instance != null && BaseApp.Instance.IsInited, 6000);
    }

    /// <summary>
    /// The viewer, started on the shipped scene, opens a scene with a building and rooms, one whose
    /// second placement names a bundle the library lacks (its download failure is logged and the
    /// scene still loads), then the shipped scene again: each scene's objects are there and the old
    /// scenes' teardown logs no exception.
    /// </summary>
    [Fact]
    public void ViewerOpensThreeScenesOneAfterAnother()
    {
        Start("view");
        Harness.Send("PreviewScene " + File.ReadAllText(DataFile("scene_rooms.json")));
        Assert.True(WaitForApp(), "the scene with rooms did not open");
        Assert.NotNull(ObjectManager.Instance.FindObject<Dranonor.Building>("bd1"));

        Harness.Send("PreviewScene " + SceneWithAMissingBundle);
        Assert.True(WaitForApp(), "the scene with a missing bundle did not open");
        Assert.NotNull(UserObjectManager.Instance.FindObject("a1"));
        Assert.NotNull(UserObjectManager.Instance.FindObject("a2"));

        Harness.Send("PreviewScene @scene.json");
        Assert.True(WaitForApp(), "the shipped scene did not open");
        Assert.NotNull(UserObjectManager.Instance.FindObject("box0"));
        Assert.Null(UserObjectManager.Instance.FindObject("a1"));
        AssertNoException();
    }

    /// <summary>
    /// The page sets a base map on two floors of a new building, the panel never opened: at the
    /// building's level, where no floor is current, the call is refused; on each floor the image
    /// shows on the quad, sized from the image's pixels, and the floor keeps its address.
    /// </summary>
    [Fact]
    public void BaseMapImageShowsAtItsSize()
    {
        Start("edit", "scene.json");
        Harness.Send("SetCommand [{\"cmd\":\"CreateBuilding\",\"id\":\"bd1\"}," +
            "{\"cmd\":\"CreateFloorPlan\",\"id\":\"fp1\",\"name\":\"F1\",\"height\":\"0\",\"bID\":\"bd1\"}," +
            "{\"cmd\":\"CreateFloorPlan\",\"id\":\"fp2\",\"name\":\"F2\",\"height\":\"3\",\"bID\":\"bd1\"}," +
            "{\"cmd\":\"ChangeObjectLevel\",\"id\":\"bd1\"}]");
        Dranonor.FloorPlan fp1 = ObjectManager.Instance.FindObject<Dranonor.FloorPlan>("fp1");
        Dranonor.FloorPlan fp2 = ObjectManager.Instance.FindObject<Dranonor.FloorPlan>("fp2");
        Assert.False(BaseMapPanel.Instance.gameObject.activeSelf);

        Harness.Send("SetBaseMap " + DataFile("sceneswitch_map40x20.png"));
        Assert.Equal(string.Empty, fp1.baseMapUrl);
        Assert.Equal(string.Empty, fp2.baseMapUrl);

        AssertBaseMapOn(fp1, "sceneswitch_map40x20.png", 40, 20);
        AssertBaseMapOn(fp2, "sceneswitch_map30x60.png", 30, 60);
        AssertNoException();
    }

    static void AssertBaseMapOn(Dranonor.FloorPlan plan, string image, int width, int height)
    {
        Harness.Send("SetCommand {\"cmd\":\"ChangeObjectLevel\",\"id\":\"" + plan.ID + "\"}");
        Harness.Send("SetBaseMap " + DataFile(image));
        GameObject quad = BaseMapPanel.Instance.BaseMapObject;
        Assert.Equal(DataFile(image), plan.baseMapUrl);
        Assert.True(quad.activeSelf);
        Assert.Equal(width, quad.GetComponent<Renderer>().material.mainTexture.width);
        Vector3 size = quad.GetComponent<MeshFilter>().mesh.bounds.size;
        Assert.Equal(width * MetresPerPixel, size.x, 4);
        Assert.Equal(height * MetresPerPixel, size.z, 4);
        Assert.Equal(plan.transform.position.y + 0.1f, quad.transform.position.y, 4);
    }

    /// <summary>
    /// The page marks the scene saved twice, with text that is no JSON (logged, nothing changes) and
    /// with a scene id but no bundle key, then opens a scene of two placements: the library is still
    /// found, and both placements get its entry's model.
    /// </summary>
    [Fact]
    public void SetSceneSavedThenEditSceneOpensTheSceneWithItsBundles()
    {
        Start("edit", "scene.json");
        Harness.Send("SetSceneSaved {sceneId:");
        Harness.Send("SetSceneSaved {\"sceneId\":\"s1\"}");
        Harness.Send("EditScene " + SceneWithTwoBoxes);
        Assert.True(WaitForApp(), "the scene did not open");
        BundleObj entry = BundleLibrary.Instance.FindBundleObj("P1");
        Assert.NotNull(entry);
        foreach (string uid in new[] { "b1", "b2" })
        {
            Placement pm = (Placement)UserObjectManager.Instance.FindObject(uid);
            Assert.True(EngineLoop.RunUntil(() => pm.transform.Find("RealObject") != null, BundleTests.LoadFrames), uid + " got no model");
            Assert.Same(entry, pm.GetBundleObj());
        }
        AssertNoException();
    }
}
