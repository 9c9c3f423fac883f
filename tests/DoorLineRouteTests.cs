using System;
using System.IO;
using System.Linq;
using Dranonor;
using LitJson;
using UnityEngine;
using Xunit;

/// <summary>
/// Doors and windows on walls, line points, routes and leak-water lines, and materials kept on
/// placements: the jobs that rest on the shipped prefabs (door icons, line point, arrow) and the
/// shader configuration.
/// </summary>
public class DoorLineRouteTests
{
    /// <summary>The scene JSON written to a new file, for a start that loads it.</summary>
    static string WriteScene(JsonData scene)
    {
        string file = Path.Combine(AppContext.BaseDirectory, "doorlineroute_" + Guid.NewGuid().ToString("N") + ".json");
        File.WriteAllText(file, scene.ToJson());
        return file;
    }

    static JsonData Walls(JsonData scene)
    {
        return scene["objects"]["0"]["bds"]["bd1"]["plans"]["fp1"]["walls"];
    }

    /// <summary>
    /// A door and a window placed on two walls are built with their plan icons and saved on their
    /// walls; the saved scene loads back in the editor, builds them again and saves the same walls.
    /// </summary>
    [Fact]
    public void DoorAndWindowOnWallsSaveLoadBackAndSaveAgain()
    {
        Harness.Start("edit", "scene_rooms.json");
        Harness.Send("SetCommand [{\"cmd\":\"CreateDoorOrWin\",\"id\":\"d1\",\"name\":\"Door\",\"bID\":\"P1\",\"pos\":\"2,0,0\",\"wID\":\"2\"},"
            + "{\"cmd\":\"CreateDoorOrWin\",\"id\":\"w1\",\"name\":\"Win\",\"bID\":\"P1\",\"pos\":\"4,0,1.5\",\"wID\":\"5\",\"isWin\":\"True\"}]");
        Assert.NotNull(ObjectManager.Instance.FindObject<DoorOrWindow>("d1").IconPrefab);
        Assert.NotNull(ObjectManager.Instance.FindObject<DoorOrWindow>("w1").IconPrefab);

        JsonData walls = Walls(SceneModelTests.SavedScene());
        Assert.Equal("2,0,0", walls["2"]["dws"]["d1"]["pos"].ToString());
        Assert.Equal("4,0,1.5", walls["5"]["dws"]["w1"]["pos"].ToString());
        Assert.Equal("True", walls["5"]["dws"]["w1"]["isWin"].ToString());

        Harness.Start("edit", WriteScene(SceneModelTests.SavedScene()));

        DoorOrWindow window = ObjectManager.Instance.FindObject<DoorOrWindow>("w1");
        Assert.True(window.IsWindow);
        Assert.NotNull(window.IconPrefab);
        Assert.NotNull(ObjectManager.Instance.FindObject<DoorOrWindow>("d1").IconPrefab);
        Assert.Equal(walls.ToJson(), Walls(SceneModelTests.SavedScene()).ToJson());
    }

    /// <summary>
    /// EditLines opens two lines with their points on the floor plan, each point with its name and
    /// position; a second EditLines for a line already open leaves its points, and a line with no
    /// points is not opened.
    /// </summary>
    [Fact]
    public void EditLinesKeepsThePointsOfTwoLines()
    {
        Harness.Start("edit");
        Harness.Send("SetCommand {\"cmd\":\"EditLines\",\"lineDatas\":["
            + "{\"id\":\"L1\",\"pts\":[{\"id\":\"p1\",\"name\":\"A\",\"pos\":[0,0,0]},{\"id\":\"p2\",\"name\":\"B\",\"pos\":[4,0,0]},{\"id\":\"p3\",\"name\":\"C\",\"pos\":[4,0,3]}]},"
            + "{\"id\":\"L2\",\"pts\":[{\"id\":\"q1\",\"name\":\"X\",\"pos\":[1,0,1]},{\"id\":\"q2\",\"name\":\"Y\",\"pos\":[2,0,5]}]}]}");
        Harness.Send("SetCommand {\"cmd\":\"EditLines\",\"lineDatas\":["
            + "{\"id\":\"L1\",\"pts\":[{\"id\":\"p9\",\"name\":\"Z\",\"pos\":[9,0,9]}]},{\"id\":\"L3\",\"pts\":[]}]}");

        LineData l1 = LineTool.Instance.GetLineData("L1");
        LineData l2 = LineTool.Instance.GetLineData("L2");
        Assert.Equal(new[] { "A", "B", "C" }, l1.Points.Select(p => p.name));
        Assert.Equal(new[] { "X", "Y" }, l2.Points.Select(p => p.name));
        Assert.Equal(new Vector3(4, 0, 3), l1.Points[2].transform.localPosition);
        Assert.Equal(new Vector3(2, 0, 5), l2.Points[1].transform.localPosition);
        Assert.Same(ObjectManager.Instance.FindObject<PosPoint>("p2"), l1.Points[1]);
        Assert.Null(LineTool.Instance.GetLineData("L3"));
    }

    /// <summary>
    /// A route and two leak-water lines are made on the floor plan, their points marked by arrows
    /// in the line's colour, and the saved scene holds them with their paths and colours.
    /// </summary>
    [Fact]
    public void RouteAndLeakWaterLinesAreMadeAndSaved()
    {
        Harness.Start("edit");
        Harness.Send("SetCommand [{\"cmd\":\"CreateRoute\",\"id\":\"r1\",\"pID\":\"1\",\"path\":[\"0,0,0\",\"4,0,0\",\"4,0,3\"],\"color\":\"1,0,0,1\"},"
            + "{\"cmd\":\"CreateLeakWaterLine\",\"id\":\"lw1\",\"pID\":\"1\",\"path\":[\"1,0,1\",\"2,0,5\"],\"color\":\"0,0,1,1\"},"
            + "{\"cmd\":\"CreateLeakWaterLine\",\"id\":\"lw2\",\"pID\":\"1\",\"path\":[\"0,0,2\",\"3,0,2\"],\"color\":\"0,1,0,1\"}]");

        LoftPoint point = ObjectManager.Instance.FindObject<Loft>("r1").GetComponentInChildren<LoftPoint>();
        Assert.Equal(Color.red, point.Anchor.GetComponent<Renderer>().sharedMaterials[1].color);

        JsonData plan = SceneModelTests.SavedScene()["objects"]["0"]["plan"]["1"];
        Assert.Equal(3, plan["routes"]["r1"]["path"].Count);
        Assert.Equal("1 0 0 1", plan["routes"]["r1"]["col"].ToString());
        Assert.Equal("4 0 3", plan["routes"]["r1"]["path"][2].ToString());
        Assert.Equal("2 0 5", plan["leakWaterLines"]["lw1"]["path"][1].ToString());
        Assert.Equal("0 1 0 1", plan["leakWaterLines"]["lw2"]["col"].ToString());
    }

    /// <summary>
    /// A colour given to one of two placements in the material panel is saved as that placement's
    /// material with the colour (the other placement saves none), and the saved scene loads back
    /// with the colour on the placement.
    /// </summary>
    [Fact]
    public void PlacementsChangedColourIsSavedAndLoadsBack()
    {
        Harness.Start("edit");
        string art = BundleTests.UseModelFolderWithArt();
        BundleTests.CreatePlacement("lib1", "P1");
        BundleTests.CreatePlacement("lib2", "P1");
        Placement a = BundleTests.FindPlacement("lib1");
        Placement b = BundleTests.FindPlacement("lib2");
        Assert.True(EngineLoop.RunUntil(() => BundleTests.HasModel(a) && BundleTests.HasModel(b), BundleTests.LoadFrames), "the bundle's model did not load");
        BundleTests.ChangeColorInPanel(0, Color.red, "lib1");

        JsonData scene = SceneModelTests.SavedScene();
        JsonData plcs = scene["objects"]["0"]["plan"]["1"]["plcs"];
        JsonData saved = plcs[a.ID];
        Assert.False(plcs[b.ID].ContainsKey("mats"));
        JsonData slot = saved["mats"]["0.0."];
        JsonData mat = scene["matList"][int.Parse(slot[0].ToString())];
        Assert.Equal("Standard", mat["shader"].ToString());
        Assert.Equal("[\"_Color\",0,\"1,0,0,1\"]", mat["props"][0].ToJson());

        File.Copy(Path.Combine(AppContext.BaseDirectory, "data", "bundles", "lib.json"), Path.Combine(art, "lib.json"));
        Harness.Start("edit", WriteScene(scene), "{\"bundle\":\"" + Path.Combine(art, "lib.json") + "\"}");

        Placement loaded = BundleTests.FindPlacement("lib1");
        Assert.True(EngineLoop.RunUntil(() => BundleTests.HasModel(loaded), BundleTests.LoadFrames), "the bundle's model did not load");
        Assert.Equal(Color.red, BundleTests.ModelRenderer(loaded).sharedMaterials[0].color);
        Assert.Equal(new Color(0.9f, 0.9f, 0.9f, 1f), BundleTests.ModelRenderer(loaded).sharedMaterials[1].color);
        Assert.Equal(new Color(0.2f, 0.4f, 0.6f, 1f), BundleTests.ModelRenderer(BundleTests.FindPlacement("lib2")).sharedMaterials[0].color);
    }

    /// <summary>
    /// A curve-line group whose path goes from the world's plan to the building's floor plan for one
    /// placement and back makes a line for each part with two or more placements; destroying the
    /// group removes every one of them.
    /// </summary>
    [Fact]
    public void CurveLineGroupWithASinglePlacementPartIsDestroyedWhole()
    {
        Harness.Start("view", "doorwall_scene.json");
        Harness.Send("SetCommand [{\"cmd\":\"CreatePlacement\",\"id\":\"a1\",\"uid\":\"a1\",\"bundleId\":\"P1\",\"pos\":[1,0,1]},"
            + "{\"cmd\":\"CreatePlacement\",\"id\":\"a2\",\"uid\":\"a2\",\"bundleId\":\"P1\",\"pos\":[2,0,1]},"
            + "{\"cmd\":\"CreatePlacement\",\"id\":\"c1\",\"uid\":\"c1\",\"bundleId\":\"P1\",\"parentId\":\"fp1\",\"pos\":[3,0,1]},"
            + "{\"cmd\":\"CreatePlacement\",\"id\":\"e1\",\"uid\":\"e1\",\"bundleId\":\"P1\",\"pos\":[4,0,1]},"
            + "{\"cmd\":\"CreatePlacement\",\"id\":\"e2\",\"uid\":\"e2\",\"bundleId\":\"P1\",\"pos\":[5,0,1]}]");
        Harness.Send("SetCommand {\"cmd\":\"CreateCurveLineForBuilding\",\"uid\":\"grp\",\"objectPath\":[\"a1\",\"a2\",\"c1\",\"e1\",\"e2\"]}");
        Assert.Equal(2, SceneModelTests.SavedScene()["objects"]["0"]["plan"]["1"]["arrowLines"].Count);

        Harness.Send("SetCommand {\"cmd\":\"DestoryCurveLineForBuilding\",\"uid\":\"grp\"}");
        JsonData plan = SceneModelTests.SavedScene()["objects"]["0"]["plan"]["1"];
        Assert.True(!plan.ContainsKey("arrowLines") || plan["arrowLines"].Count == 0, "a line of the group is left: " + plan.ToJson());
    }

    /// <summary>The wall and floor fill state, entered before any brush is chosen, runs its frames without an error.</summary>
    [Fact]
    public void FillingWallsAndFloorsWithNoBrushChosenRunsWithoutAnError()
    {
        Harness.Start("edit");
        // The brushes are static: an earlier test in this process may have chosen one.
        Brush.WALL_MAT_BUNDLEID = string.Empty;
        Brush.WALL_PREFAB_BUNDLEID = string.Empty;
        Harness.NoErrorsWhile(() => Harness.Send("SetCommand {\"cmd\":\"ChangeState\",\"name\":\"FillWallAndFloorState\"}"));
    }

    /// <summary>Leaving the route drawing state gives the camera its left-button orbit back.</summary>
    [Fact]
    public void LeavingRouteDrawingGivesTheCameraItsLeftButtonBack()
    {
        Harness.Start("edit");
        Harness.Send("SetCommand {\"cmd\":\"ChangeState\",\"name\":\"DrawRouteState\"}");
        Assert.False(OrbitCamera.Instance.enableLBInput);

        Harness.Send("SetCommand {\"cmd\":\"ChangeState\",\"name\":\"SelectState\"}");
        Assert.True(OrbitCamera.Instance.enableLBInput);
    }
}
