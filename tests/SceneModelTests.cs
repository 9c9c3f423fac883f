using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Dranonor;
using LitJson;
using UnityEngine;
using Xunit;

/// <summary>
/// The scene model: walls that close a room get the room with its floor and ceiling, a scene file with
/// a building, a floor plan, walls and a room loads in the editor and saves back the same objects, and
/// the text forms the scene files hold.
/// </summary>
public class SceneModelTests
{
    // The page creates the building and its first floor plan and enters the plan, as the building tool does.
    const string BuildingAndPlan =
        "SetCommand [{\"cmd\":\"CreateBuilding\",\"id\":\"bd1\"}," +
        "{\"cmd\":\"CreateFloorPlan\",\"id\":\"fp1\",\"name\":\"F1\",\"height\":\"0\",\"bID\":\"bd1\"}," +
        "{\"cmd\":\"ChangeObjectLevel\",\"id\":\"fp1\"}]";

    /// <summary>
    /// Draws walls on the current floor plan as the wall tools do (one command group: the walls corner
    /// to corner, sharing the corners that stand at one point, then the rooms generated). Each polyline
    /// is "x,z x,z ..." in metres; polylines are separated by '|'.
    /// </summary>
    static void DrawWalls(string polylines)
    {
        List<Wall> walls = new List<Wall>();
        CommandManager.Instance.Begin("Create Wall");
        foreach (string line in polylines.Split('|'))
        {
            Vector3[] points = line.Split(' ').Select(p => p.Split(',')).Select(xz => new Vector3(
                float.Parse(xz[0], CultureInfo.InvariantCulture), 0f, float.Parse(xz[1], CultureInfo.InvariantCulture))).ToArray();
            for (int i = 0; i + 1 < points.Length; i++)
            {
                walls.Add(GallaTo.CmdUtil.CreateWallByCmd(points[i], points[i + 1], true));
            }
        }
        GallaTo.CmdUtil.GenerateAllRoomsByCmd(walls);
        CommandManager.Instance.Commit();
    }

    static List<Room> BuiltRooms(Dranonor.FloorPlan plan)
    {
        return plan.roomList.Where(r => r.ShouldBuild).OrderBy(r => r.Area).ToList();
    }

    /// <summary>The scene JSON the page receives for "GetInfo SceneJson".</summary>
    internal static JsonData SavedScene()
    {
        return PageInfo("SceneJson");
    }

    /// <summary>The page's answer to "GetInfo what", read as JSON.</summary>
    internal static JsonData PageInfo(string what)
    {
        string page = Harness.SendAndCapture("GetInfo " + what).Trim();
        Match m = Regex.Match(page, @"^uModel\.GetInfoCallbackFunc\((.*)\)$", RegexOptions.Singleline);
        Assert.True(m.Success, page);
        return JsonMapper.ToObject((string)JsonMapper.ToObject("[" + m.Groups[1].Value + "]")[0]);
    }

    /// <summary>JSON text with the keys of every object sorted, so two trees compare as text.</summary>
    static string Canonical(JsonData d)
    {
        if (d == null) return "null";
        if (d.IsObject)
        {
            StringBuilder sb = new StringBuilder("{");
            foreach (string k in d.Keys.OrderBy(k => k, StringComparer.Ordinal))
            {
                sb.Append(System.Text.Json.JsonSerializer.Serialize(k)).Append(':').Append(Canonical(d[k])).Append(',');
            }
            return sb.Append('}').ToString();
        }
        if (d.IsArray)
        {
            StringBuilder sb = new StringBuilder("[");
            for (int i = 0; i < d.Count; i++) sb.Append(Canonical(d[i])).Append(',');
            return sb.Append(']').ToString();
        }
        return d.ToJson();
    }

    [Fact]
    public void WallsThatCloseARectangleGetARoomWithItsFloorAndCeiling()
    {
        Harness.Start("edit");
        Harness.Send(BuildingAndPlan);
        Dranonor.FloorPlan plan = ObjectManager.Instance.FindObject<Dranonor.FloorPlan>("fp1");
        Assert.Same(plan, Dranonor.FloorPlan.current);

        DrawWalls("0,0 4,0 4,3 0,3 0,0");

        Assert.Equal(4, plan.wallList.Count);
        Assert.Equal(4, plan.cornerList.Count);
        Room room = Assert.Single(BuiltRooms(plan));
        Assert.Equal(12.0, room.Area, 6);
        Assert.Same(plan, room.ParentObject);
        Floor floor = room.GetFloor();
        Ceiling ceiling = room.GetCeiling();
        Assert.NotNull(floor);
        Assert.NotNull(ceiling);
        Assert.Same(room, floor.ParentObject);
        Assert.Same(room, ceiling.ParentObject);
        // The rectangle is two triangles over its four corners.
        Mesh floorMesh = floor.GetComponent<MeshFilter>().sharedMesh;
        Assert.Equal(4, floorMesh.vertexCount);
        Assert.Equal(6, floorMesh.triangles.Length);

        JsonData saved = SavedScene()["objects"]["0"]["bds"]["bd1"]["plans"]["fp1"];
        Assert.Equal(4, saved["walls"].Count);
        JsonData savedRoom = saved["rooms"][room.ID];
        Assert.Equal(floor.ID, savedRoom["floor"]["id"].ToString());
        Assert.Equal(ceiling.ID, savedRoom["ceiling"]["id"].ToString());
        Assert.Equal(4, savedRoom["points"].Count);
    }

    [Theory]
    // Three sides leave the rectangle open: no room.
    [InlineData("0,0 4,0 4,3 0,3", "")]
    // A wall from side to side splits the rectangle into two rooms.
    [InlineData("0,0 1,0 4,0 4,3 1,3 0,3 0,0|1,0 1,3", "3 9")]
    // A closed set of walls standing free inside another is a room, and a hole in the room around it.
    [InlineData("0,0 6,0 6,4 0,4 0,0|2,1 4,1 4,3 2,3 2,1", "4 20")]
    public void RoomsAreTheAreasTheWallsClose(string walls, string areas)
    {
        Harness.Start("edit");
        Harness.Send(BuildingAndPlan);
        Dranonor.FloorPlan plan = ObjectManager.Instance.FindObject<Dranonor.FloorPlan>("fp1");

        DrawWalls(walls);

        string found = string.Join(" ", BuiltRooms(plan).Select(r => Math.Round(r.Area, 6).ToString(CultureInfo.InvariantCulture)));
        Assert.Equal(areas, found);
    }

    [Fact]
    public void ASceneWithABuildingFloorPlanWallsAndARoomLoadsAndSavesBackTheSameObjects()
    {
        string file = Path.Combine(AppContext.BaseDirectory, "data", "scene_rooms.json");
        JsonData original = JsonMapper.ToObject(File.ReadAllText(file));

        Harness.Start("edit", file);

        Building building = ObjectManager.Instance.FindObject<Building>("bd1");
        Dranonor.FloorPlan plan = ObjectManager.Instance.FindObject<Dranonor.FloorPlan>("fp1");
        Room room = ObjectManager.Instance.FindObject<Room>("14");
        Assert.NotNull(building);
        Assert.Same(building, plan.ParentObject);
        Assert.Equal(4, plan.wallList.Count);
        Assert.Same(plan, room.ParentObject);
        Assert.Equal("16", room.GetFloor().ID);
        Assert.Equal("17", room.GetCeiling().ID);
        Assert.Equal(12.0, room.Area, 6);

        JsonData saved = SavedScene();
        Assert.Equal(Canonical(original["objects"]), Canonical(saved["objects"]));
    }

    static T Find<T>(string id) where T : BaseObject
    {
        return ObjectManager.Instance.FindObject<T>(id);
    }

    static void AssertNear(Vector3 expected, Vector3 actual)
    {
        Assert.True((expected - actual).magnitude < 1e-4f, actual + " is not " + expected);
    }

    /// <summary>A page CreateWall between two points, each taking a corner already standing there.</summary>
    static string PageWall(string id, string startId, string start, string endId, string end)
    {
        return "{\"cmd\":\"CreateWall\",\"id\":\"" + id + "\",\"pID\":\"fp1\",\"sID\":\"" + startId + "\",\"eID\":\"" + endId
            + "\",\"sPos\":\"" + start + "\",\"ePos\":\"" + end + "\",\"sFP\":true,\"eFP\":true,\"exist\":true,\"param\":{\"tp\":\"StraightManualWall\"}}";
    }

    /// <summary>
    /// The page's wall commands: a wall drawn from another's end shares its corner, a split puts a
    /// new corner between two pieces, a moved corner is where the offset takes it, and merging that
    /// corner into the start corner drops the piece between them and joins the other to the start.
    /// </summary>
    [Fact]
    public void PageWallCommandsShareSplitMoveAndMergeCorners()
    {
        Harness.Start("edit");
        Harness.Send(BuildingAndPlan);
        Dranonor.FloorPlan plan = Find<Dranonor.FloorPlan>("fp1");

        Harness.Send("SetCommand [" + PageWall("w1", "a", "0,0,0", "b", "4,0,0") + "," + PageWall("w2", "c", "4,0,0", "d", "4,0,3") + "]");
        Assert.Same(Find<Wall>("w1").EndCorner, Find<Wall>("w2").StartCorner);
        Assert.Equal(3, plan.cornerList.Count);

        Harness.Send("""SetCommand {"cmd":"SplitWall","id":"w1","pos":"1,0,0","nCID":"m","nWID1":"w1a","nWID2":"w1b"}""");
        WallCorner m = Find<WallCorner>("m");
        Assert.Null(Find<Wall>("w1"));
        Assert.Same(m, Find<Wall>("w1a").EndCorner);
        Assert.Same(m, Find<Wall>("w1b").StartCorner);

        Harness.Send("""SetCommand {"cmd":"MoveWallCorner","id":"m","offset":"0,0,1"}""");
        AssertNear(new Vector3(1, 0, 1), m.Position);

        Harness.Send("""SetCommand {"cmd":"MergeWallCorner","fID":"m","tID":"a"}""");
        Assert.Null(Find<WallCorner>("m"));
        Assert.Null(Find<Wall>("w1a"));
        Assert.Same(Find<WallCorner>("a"), Find<Wall>("w1b").StartCorner);
        Assert.Equal(2, plan.wallList.Count);
        Assert.Equal(3, plan.cornerList.Count);
    }

    /// <summary>
    /// A door whose bundle is not in the library (no size yet) before a sized door on a wall of prefab
    /// modules leaves the wall split around the sized one, with no error.
    /// </summary>
    [Fact]
    public void ADoorWithNoSizeBeforeASizedDoorOnAPrefabWallLeavesItSplitAroundTheSizedOne()
    {
        JsonData scene = JsonMapper.ToObject(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "doorwall_scene.json")));
        JsonData record = scene["objects"]["0"]["bds"]["bd1"]["plans"]["fp1"]["walls"]["2"];
        record["clsId"] = 7;
        record["bIdx"] = 1;
        scene["bIdList"].Add(JsonMapper.ToObject("[\"W1\",\"1\",\"Module\",\"1,3,0.2\",\"WallPrefab\"]"));
        string file = Path.Combine(AppContext.BaseDirectory, "scenemodel_" + Guid.NewGuid().ToString("N") + ".json");
        File.WriteAllText(file, scene.ToJson());
        Harness.Start("edit", file);
        Wall wall = Find<Wall>("2");
        Assert.IsAssignableFrom<PrefabWall>(wall);
        int pieces = wall.CoreWall.subWallList.Count;
        Harness.NoErrorsWhile(() => Harness.Send("SetCommand {\"cmd\":\"CreateDoorOrWin\",\"id\":\"d0\",\"name\":\"Door\",\"bID\":\"P9\",\"pos\":\"0.8,0,0\",\"wID\":\"2\"}"));
        Assert.Equal(2, wall.doorOrWinList.Count);
        Assert.Equal(pieces, wall.CoreWall.subWallList.Count);
        Assert.Contains(wall.CoreWall.subWallList, w => w.EndCorner == wall.CoreWall.EndCorner);
    }

    /// <summary>
    /// A group of two placements stands at the bottom centre of their bounds with the placements
    /// where they were; its clone stands where the page puts it, with copies of the children in
    /// the same places relative to it; ungrouping hands the children back to the floor plan where
    /// they stand.
    /// </summary>
    [Fact]
    public void GroupCloneGroupAndUngroupKeepTheChildrenInTheirWorldPlaces()
    {
        Harness.Start("edit", "scene.json");
        Harness.Send("""SetCommand [{"cmd":"CreatePlacement","id":"box1","uid":"box1","bundleId":"P1","pos":[1,0,2]},{"cmd":"Group","id":"g1","pID":"1","childs":["box0","box1"]}]""");
        PlacementGroup group = Find<PlacementGroup>("g1");
        Placement box0 = Find<Placement>("box0"), box1 = Find<Placement>("box1");
        AssertNear(new Vector3(1.5f, 0, 2.5f), group.transform.position);
        Assert.Same(group, box0.ParentObject);
        Assert.Same(group, box1.ParentObject);
        AssertNear(new Vector3(2, 0, 3), box0.transform.position);
        AssertNear(new Vector3(1, 0, 2), box1.transform.position);

        Harness.Send("""SetCommand {"cmd":"CloneGroup","sID":"g1","dID":"g2","pos":"5,0,5","rot":"0,0,0,1","scl":"1,1,1"}""");
        PlacementGroup clone = Find<PlacementGroup>("g2");
        AssertNear(new Vector3(5, 0, 5), clone.transform.position);
        Assert.Equal(2, clone.childIDs.Count);
        AssertNear(new Vector3(5.5f, 0, 5.5f), Find<Placement>(clone.childIDs[0]).transform.position);
        AssertNear(new Vector3(4.5f, 0, 4.5f), Find<Placement>(clone.childIDs[1]).transform.position);

        Harness.Send("""SetCommand {"cmd":"Ungroup","id":"g1"}""");
        Assert.Null(Find<PlacementGroup>("g1"));
        Assert.Same(Find<Dranonor.FloorPlan>("1"), box0.ParentObject);
        AssertNear(new Vector3(2, 0, 3), box0.transform.position);
        AssertNear(new Vector3(1, 0, 2), box1.transform.position);
    }

    /// <summary>
    /// The viewer loads a scene with a building with its floor plan combined: the walls are one
    /// mesh over the four walls (corners 0..4 by 0..3, up to the tallest wall, 3 m), and the room's
    /// floor is one mesh under the building (at 10.5,0,-3.25) over the room.
    /// </summary>
    [Fact]
    public void TheViewerLoadsABuildingWithItsFloorPlanCombined()
    {
        Harness.Start("view", Path.Combine(AppContext.BaseDirectory, "data", "scene_rooms.json"));
        Dranonor.FloorPlan plan = Find<Dranonor.FloorPlan>("fp1");

        Assert.True(plan.IsCombined);
        Bounds walls = Assert.Single(plan.combineWallList).GetComponent<MeshFilter>().sharedMesh.bounds;
        AssertNear(new Vector3(2, 1.5f, 1.5f), walls.center);
        Assert.Equal(3f, walls.size.y, 4);
        Bounds floor = Assert.Single(plan.combineFloorList).GetComponent<MeshFilter>().sharedMesh.bounds;
        AssertNear(new Vector3(12.5f, 0.01f, -1.75f), floor.center);
        AssertNear(new Vector3(4, 0, 3), floor.size);
    }

    /// <summary>
    /// A door whose bundle is not in the library (no size yet) stands on a wall beside a door that has one:
    /// the wall is still split around the sized door, from its start corner to its end corner, with no error.
    /// </summary>
    [Theory]
    [InlineData("0.8,0,0")] // before the sized door
    [InlineData("3.2,0,0")] // after it
    public void ADoorWithNoSizeBesideASizedDoorLeavesTheWallSplitAroundTheSizedOne(string pos)
    {
        Harness.Start("edit", "doorwall_scene.json");
        Wall wall = Find<Wall>("2");
        int pieces = wall.CoreWall.subWallList.Count;
        Harness.NoErrorsWhile(() => Harness.Send("SetCommand {\"cmd\":\"CreateDoorOrWin\",\"id\":\"d0\",\"name\":\"Door\",\"bID\":\"P9\",\"pos\":\"" + pos + "\",\"wID\":\"2\"}"));
        Assert.Equal(2, wall.doorOrWinList.Count);
        Assert.Equal(pieces, wall.CoreWall.subWallList.Count);
        Assert.Same(wall.CoreWall.StartCorner, wall.CoreWall.subWallList[0].StartCorner);
        Assert.Contains(wall.CoreWall.subWallList, w => w.EndCorner == wall.CoreWall.EndCorner);
    }

    /// <summary>
    /// A wall whose top leans back along it (its saved top offset points from its end to its start) keeps
    /// that lean when its height is changed in the multi-wall menu.
    /// </summary>
    [Fact]
    public void AWallLeaningBackKeepsItsLeanWhenItsHeightIsChanged()
    {
        JsonData scene = JsonMapper.ToObject(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "scene_rooms.json")));
        scene["objects"]["0"]["bds"]["bd1"]["plans"]["fp1"]["walls"]["2"]["tpOS"] = "-0.5,0,0";
        string file = Path.Combine(AppContext.BaseDirectory, "scenemodel_" + Guid.NewGuid().ToString("N") + ".json");
        File.WriteAllText(file, scene.ToJson());
        Harness.Start("edit", file);

        Harness.Select("2", "5");
        GallaTo.MuiltWallMenu menu = GallaTo.MiniMenu.Instance.GetComponentInChildren<GallaTo.MuiltWallMenu>(true);
        Harness.Click(menu.toggleParam.gameObject);
        Harness.Type(menu.txtWallH, "3.5");

        JsonData wall = SavedScene()["objects"]["0"]["bds"]["bd1"]["plans"]["fp1"]["walls"]["2"];
        Assert.Equal("3.5", wall["ht"].ToString());
        AssertNear(new Vector3(-0.5f, 0, 0), StringConverter.ParseVector3(wall["tpOS"].ToString()));
    }

    [Fact]
    public void SceneTextFormsReadBackAsTheLoadersUseThem()
    {
        CultureInfo old = CultureInfo.CurrentCulture;
        // A culture that writes decimal commas must not change the files' forms.
        CultureInfo comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        comma.NumberFormat.NumberDecimalSeparator = ",";
        comma.NumberFormat.NumberGroupSeparator = ".";
        CultureInfo.CurrentCulture = comma;
        try
        {
            Assert.Equal("10.5,0,-3.25", StringConverter.ToString(new Vector3(10.5f, 0f, -3.25f)));
            Assert.Equal(new Vector3(10.5f, 0f, -3.25f), StringConverter.ParseVector3("10.5,0,-3.25"));
            Assert.Equal(new Vector2(0.6f, 0.6f), StringConverter.ParseVector2("0.6,0.6"));
            Assert.Equal("0,0,0,1", StringConverter.ToString(Quaternion.identity));
            Assert.Equal(Quaternion.identity, StringConverter.ParseQuaternion(""));

            // Values that have no short decimal form come back exactly.
            Vector3 v = new Vector3(1f / 3f, 0.1f, -123456.79f);
            Assert.Equal(v, StringConverter.ParseVector3(StringConverter.ToString(v)));
            Quaternion q = Quaternion.Euler(0f, 37f, 0f);
            Quaternion qBack = StringConverter.ParseQuaternion(StringConverter.ToString(q));
            Assert.Equal(new Vector4(q.x, q.y, q.z, q.w), new Vector4(qBack.x, qBack.y, qBack.z, qBack.w));

            // A colour without alpha is opaque; an HTML colour reads its alpha too.
            Assert.Equal(new Color(1f, 0.5f, 0f, 1f), StringConverter.ParseColor("1,0.5,0"));
            Assert.Equal(new Color(1f, 0f, 0f, 128f / 255f), StringConverter.ParseColor("#FF000080"));
            // The engine's own form, as Vector3.ToString writes it.
            Assert.Equal(new Vector3(1f, 2f, 3f), StringConverter.ParseVector3("(1.0, 2.0, 3.0)"));
        }
        finally
        {
            CultureInfo.CurrentCulture = old;
        }
    }

    /// <summary>
    /// A floor plan's clone, undone and then sent again by the page as its JSON command (the plan's
    /// snapshot holding its room, its group with two placements and its label), comes back whole:
    /// the room with its outline, the group with its children, the label at its size.
    /// </summary>
    [Fact]
    public void AFloorPlanCloneSentAsJsonBringsBackItsRoomGroupChildrenAndLabel()
    {
        Harness.Start("edit", Path.Combine(AppContext.BaseDirectory, "data", "scene_rooms.json"));
        Harness.Send("""SetCommand [{"cmd":"CreatePlacement","id":"box1","bundleId":"P1","parentId":"fp1","pos":[1,0,1]},{"cmd":"CreatePlacement","id":"box2","bundleId":"P1","parentId":"fp1","pos":[3,0,2]},{"cmd":"Group","id":"g1","pID":"fp1","childs":["box1","box2"]},{"cmd":"CreateText3D","id":"t1","pID":"fp1","pos":"1,0,1"}]""");
        Dranonor.FloorPlan source = Find<Dranonor.FloorPlan>("fp1");
        Dranonor.FloorPlan clone = BaseApp.Instance.CloneFloorPlanByCmd(source.ParentObject as Building, 3f, source);
        Vector3 labelScale = Assert.Single(clone.text3DList).transform.localScale;

        // The plan's snapshot as the page sends it: the plan's own entries (an empty plan's, under
        // the clone's id) and, in its lists, each object's snapshot as that object writes it.
        JsonData mem = MementoJson(Find<Dranonor.FloorPlan>("1").CreateMemento());
        mem["id"] = clone.ID;
        mem["pID"] = source.ParentObject.ID;
        mem["_roomMemList"].Add(MementoJson(Assert.Single(clone.roomList).CreateMemento()));
        mem["_groupMemList"].Add(MementoJson(Assert.Single(clone.groupList).CreateMemento()));
        mem["_text3DMemList"].Add(MementoJson(clone.text3DList[0].CreateMemento()));
        string cloneId = clone.ID;
        CommandManager.Instance.Undo();
        Assert.Null(Find<Dranonor.FloorPlan>(cloneId));

        Harness.Send("SetCommand {\"cmd\":\"CloneFloorPlan\",\"sID\":\"fp1\",\"dID\":\"" + cloneId + "\",\"bID\":\"bd1\",\"h\":3,\"mem\":" + mem.ToJson() + "}");

        clone = Find<Dranonor.FloorPlan>(cloneId);
        Room room = Assert.Single(clone.roomList);
        Assert.True(room.ShouldBuild);
        Assert.Equal(4, room.room_algorithm_data.mSurroundPoints.Count);
        PlacementGroup group = Assert.Single(clone.groupList);
        Assert.Equal(2, group.childIDs.Count);
        Assert.All(group.childIDs, id => Assert.Same(group, Find<Placement>(id).ParentObject));
        AssertNear(labelScale, Assert.Single(clone.text3DList).transform.localScale);
    }

    /// <summary>
    /// A label turned and scaled (as the label's angle and size handles set it) is cloned by the
    /// page's CloneSelection: the clone is turned and scaled as its source.
    /// </summary>
    [Fact]
    public void AClonedLabelKeepsItsTurnAndScale()
    {
        Harness.Start("edit", "scene.json");
        Harness.Send("""SetCommand {"cmd":"CreateText3D","id":"t1","pID":"1","pos":"1,0,2"}""");
        Text3D label = Find<Text3D>("t1");
        label.RotateY = 30f;
        label.Scale = new Vector2(2f, 3f);
        label.Build();

        Harness.Send("""SetCommand {"cmd":"CloneSelection","sourceIdList":["t1"],"cloneIdList":["t2"],"groupCloneCmds":[],"buildCloneCmds":[]}""");

        Transform clone = Find<Text3D>("t2").transform;
        Assert.True(Quaternion.Angle(label.transform.localRotation, clone.localRotation) < 0.01f, "the clone is turned to " + clone.localRotation.eulerAngles);
        AssertNear(label.transform.localScale, clone.localScale);
    }

    /// <summary>
    /// A placement with a property, a custom texture and a slot's colour changed in the material
    /// panel, cloned by the page's ClonePlacement that carries its snapshot as JSON: the clone has
    /// them all.
    /// </summary>
    [Fact]
    public void APlacementClonedFromItsJsonSnapshotKeepsItsPropertyTextureAndMaterial()
    {
        Harness.Start("edit");
        BundleTests.UseModelFolderWithArt();
        BundleTests.CreatePlacement("lib1", "P1");
        Placement pm = BundleTests.FindPlacement("lib1");
        Assert.True(EngineLoop.RunUntil(() => BundleTests.HasModel(pm), BundleTests.LoadFrames), "the bundle's model did not load");
        pm.addProperty("kind", "pump");
        Harness.Send("SetCommand {\"cmd\":\"CustomTexture\",\"id\":\"" + pm.ID + "\",\"nTID\":\"oak.png\"}");
        BundleTests.ChangeColorInPanel(0, Color.red, "lib1");

        Harness.Send("SetCommand {\"cmd\":\"ClonePlacement\",\"sID\":\"" + pm.ID + "\",\"dID\":\"copy1\",\"pID\":\"1\",\"bID\":\"P1\",\"name\":\"copy\",\"mem\":" + MementoJson(pm.CreateMemento()).ToJson() + "}");

        Placement copy = Find<Placement>("copy1");
        Assert.True(EngineLoop.RunUntil(() => BundleTests.HasModel(copy), BundleTests.LoadFrames), "the clone's model did not load");
        Assert.Equal("pump", copy.getProperty("kind"));
        Assert.Equal("oak", copy.GetCustomTextureID());
        Assert.Equal(Color.red, BundleTests.ModelRenderer(copy).sharedMaterials[0].color);
    }

    /// <summary>
    /// A placement cloned, then deleted and brought back by undo, all before its model has loaded:
    /// the model then loads on the clone and on the placement without an error.
    /// </summary>
    [Fact]
    public void APlacementClonedOrDeletedBeforeItsModelLoadsGetsItsModel()
    {
        Harness.Start("edit");
        BundleTests.UseModelFolderWithArt();
        Program.Send("SetCommand {\"cmd\":\"CreatePlacement\",\"uid\":\"lib1\",\"bundleId\":\"P1\",\"pos\":[1,0,2]}");
        EngineLoop.RunFrames(2);
        Placement pm = BundleTests.FindPlacement("lib1");
        Assert.False(BundleTests.HasModel(pm));

        Harness.NoErrorsWhile(() =>
        {
            CmdClonePlacement clone = new CmdClonePlacement(pm);
            CommandManager.Instance.Execute(clone);
            CommandManager.Instance.Execute(new CmdDestroyObject(pm));
            CommandManager.Instance.Undo();
            Placement back = Find<Placement>(pm.ID);
            Assert.True(EngineLoop.RunUntil(() => BundleTests.HasModel(back) && BundleTests.HasModel(clone.GetResult()), BundleTests.LoadFrames), "the models did not load");
        });
    }

    /// <summary>An object's snapshot as it writes itself, read as JSON.</summary>
    static JsonData MementoJson(IMemento memento)
    {
        JsonWriter writer = new JsonWriter();
        writer.WriteObjectStart();
        memento.SerializeToJson(writer);
        writer.WriteObjectEnd();
        return JsonMapper.ToObject(writer.ToString());
    }
}
