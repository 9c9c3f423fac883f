using System;
using System.Collections.Generic;
using System.Linq;
using Dranonor;
using LitJson;
using UnityEngine;
using Xunit;

/// <summary>
/// Page commands sent as JSON by SetCommand: a placement's bundle changed, placements cloned, rooms
/// made and generated, a floor plan cleared, and an object moved along points.
/// </summary>
public class PageCommandTests
{
    /// <summary>
    /// Runs the job with the exceptions it logs collected (the stand-in logs those of Update and
    /// SendMessage, the command task logs a throwing command as an error), asserts there were none,
    /// and returns the other errors logged.
    /// </summary>
    static List<string> NoExceptionWhile(Action job)
    {
        List<string> errors = new List<string>();
        Application.LogCallback onLog = (message, stack, type) =>
        {
            if (type == LogType.Exception || type == LogType.Error) errors.Add(type + ": " + message);
        };
        Application.logMessageReceived += onLog;
        try
        {
            job();
        }
        finally
        {
            Application.logMessageReceived -= onLog;
        }
        string thrown = errors.FirstOrDefault(e => e.StartsWith("Exception") || e.Contains("Exception:"));
        Assert.True(thrown == null, thrown);
        return errors;
    }

    static Placement ByUid(string uid)
    {
        return UserObjectManager.Instance.FindObject(uid) as Placement;
    }

    static string Room(string id, string name, string pts)
    {
        return "{\"cmd\":\"CreateRoom\",\"id\":\"" + id + "\",\"pID\":\"1\",\"texID\":\"\",\"tileW\":\"0.6\",\"tileH\":\"0.6\","
            + "\"name\":\"" + name + "\",\"data\":{\"build\":\"1\",\"pts\":[" + pts + "],\"corners\":[]}}";
    }

    /// <summary>
    /// Two placements change to bundle P2: their bundle id, the scene JSON's bundle list and the
    /// count by bundle name P2. An id the library lacks is logged and leaves them with P2, and one
    /// of them is then destroyed.
    /// </summary>
    [Fact]
    public void TwoPlacementsChangeBundleAndAnUnknownBundleLeavesThemAsTheyAre()
    {
        Harness.Start("edit", "scene.json");
        Harness.Send("SetCommand [{\"cmd\":\"CreatePlacement\",\"id\":\"box1\",\"uid\":\"box1\",\"bundleId\":\"P1\",\"pos\":[1,0,2]}]");

        List<string> errors = NoExceptionWhile(() =>
        {
            Harness.Send("SetCommand [{\"cmd\":\"ChangePlacementBundle\",\"uid\":\"box0\",\"bundleId\":\"P2\"},"
                + "{\"cmd\":\"ChangePlacementBundle\",\"uid\":\"box1\",\"bundleId\":\"P2\"}]");
            Assert.Equal("P2", ByUid("box0").BundleId);
            Assert.Equal("P2", ByUid("box1").BundleId);
            Assert.Equal("{\"P2\":2}", SceneModelTests.PageInfo("CoutObjectByBundle").ToJson());

            Harness.Send("SetCommand {\"cmd\":\"ChangePlacementBundle\",\"uid\":\"box0\",\"bundleId\":\"NoSuchBundle\"}");
            JsonData scene = SceneModelTests.SavedScene();
            Assert.Equal(1, scene["bIdList"].Count);
            Assert.Equal("P2", scene["bIdList"][0][0].ToString());
            Assert.Equal(2, scene["objects"]["0"]["plan"]["1"]["plcs"].Count);
            Assert.Equal("{\"P2\":2}", SceneModelTests.PageInfo("CoutObjectByBundle").ToJson());

            Harness.Send("SetCommand {\"cmd\":\"Destroy\",\"uid\":\"box0\"}");
            Assert.Null(ByUid("box0"));
        });
        Assert.Contains(errors, e => e.Contains("NoSuchBundle"));
    }

    /// <summary>The page clones box0 twice, each clone from its memento, at its own place.</summary>
    [Fact]
    public void TwoPlacementsAreClonedFromThePage()
    {
        Harness.Start("edit", "scene.json");

        NoExceptionWhile(() => Harness.Send("SetCommand ["
            + "{\"cmd\":\"ClonePlacement\",\"sID\":\"box0\",\"dID\":\"c1\",\"pID\":\"1\",\"bID\":\"P1\",\"name\":\"Copy1\",\"mem\":"
            + "{\"type\":3,\"id\":\"c1\",\"pID\":\"1\",\"bID\":\"P1\",\"name\":\"Copy1\",\"pos\":\"5,0,1\",\"rot\":\"0,0,0,1\",\"scl\":\"1,1,1\",\"receiveData\":\"False\"}},"
            + "{\"cmd\":\"ClonePlacement\",\"sID\":\"box0\",\"dID\":\"c2\",\"pID\":\"1\",\"bID\":\"P1\",\"name\":\"Copy2\",\"mem\":"
            + "{\"type\":3,\"id\":\"c2\",\"pID\":\"1\",\"bID\":\"P1\",\"name\":\"Copy2\",\"pos\":\"6,0,2\",\"rot\":\"0,0,0,1\",\"scl\":\"1,1,1\",\"receiveData\":\"False\"}}]"));

        JsonData plcs = SceneModelTests.SavedScene()["objects"]["0"]["plan"]["1"]["plcs"];
        Assert.Equal(3, plcs.Count);
        Assert.Equal("5,0,1", plcs["c1"]["pos"].ToString());
        Assert.Equal("6,0,2", plcs["c2"]["pos"].ToString());
        Assert.Equal("P1", ObjectManager.Instance.FindObject<Placement>("c2").BundleId);
    }

    /// <summary>
    /// The page makes two rooms on the floor plan, then generates two more through GenerateAllRooms
    /// with its list of CreateRoom commands; each is built from its outline.
    /// </summary>
    [Fact]
    public void TwoRoomsAreMadeAndThenGeneratedFromThePage()
    {
        Harness.Start("edit", "scene.json");
        string left = "\"0,0,0\",\"0,0,3\",\"4,0,3\",\"4,0,0\"";
        string right = "\"5,0,0\",\"5,0,3\",\"8,0,3\",\"8,0,0\"";

        NoExceptionWhile(() =>
        {
            Harness.Send("SetCommand [" + Room("r1", "RoomA", left) + "," + Room("r2", "RoomB", right) + "]");
            Harness.Send("SetCommand {\"cmd\":\"GenerateAllRooms\",\"cmds\":[" + Room("r3", "RoomC", left) + "," + Room("r4", "RoomD", right) + "]}");
        });

        Dranonor.FloorPlan plan = ObjectManager.Instance.FindObject<Dranonor.FloorPlan>("1");
        Assert.Equal(new[] { "r1", "r2", "r3", "r4" }, plan.roomList.Select(r => r.ID).OrderBy(i => i).ToArray());
        JsonData rooms = SceneModelTests.SavedScene()["objects"]["0"]["plan"]["1"]["rooms"];
        Assert.Equal("RoomD", rooms["r4"]["name"].ToString());
        Assert.Equal("8,0,3", rooms["r4"]["points"][2].ToString());
    }

    /// <summary>
    /// The page's ClearFloorPlan on a floor plan with four walls, a room and a placement leaves it
    /// with no walls, rooms or placements.
    /// </summary>
    [Fact]
    public void AFloorPlanClearedByThePageHoldsNoWalls()
    {
        Harness.Start("edit", "scene_rooms.json");
        Dranonor.FloorPlan plan = ObjectManager.Instance.FindObject<Dranonor.FloorPlan>("fp1");
        Assert.Equal(4, plan.wallList.Count);

        NoExceptionWhile(() => Harness.Send("SetCommand {\"cmd\":\"ClearFloorPlan\",\"id\":\"fp1\"}"));

        Assert.Empty(plan.wallList);
        Assert.Empty(plan.roomList);
        Assert.Empty(plan.placementList);
        JsonData fp1 = SceneModelTests.SavedScene()["objects"]["0"]["bds"]["bd1"]["plans"]["fp1"];
        Assert.False(fp1.ContainsKey("walls"));
    }

    /// <summary>
    /// MovePath along three points: the object starts on the first, passes the second and ends on
    /// the third.
    /// </summary>
    [Fact]
    public void AnObjectMovesAlongThreePoints()
    {
        Harness.Start("edit", "scene.json");
        Placement box = ByUid("box0");
        Vector3 middle = new Vector3(4, 0, 0);
        Vector3 last = new Vector3(4, 0, 4);
        float nearestToMiddle = float.MaxValue;

        NoExceptionWhile(() =>
        {
            Program.Send("SetCommand {\"cmd\":\"MovePath\",\"uid\":\"box0\",\"pointPath\":[[0,0,0],[4,0,0],[4,0,4]],\"time\":0.2,\"speed\":0}");
            EngineLoop.RunUntil(() =>
            {
                nearestToMiddle = Mathf.Min(nearestToMiddle, (box.transform.position - middle).magnitude);
                return (box.transform.position - last).magnitude < 1e-3f;
            }, 200);
        });

        Assert.True(nearestToMiddle < 1e-3f, "nearest to the middle point: " + nearestToMiddle);
        Assert.True((box.transform.position - last).magnitude < 1e-3f, "box0 ends at " + box.transform.position);
    }

    /// <summary>
    /// The viewer's destroy and clone commands, each made anew from the JSON another wrote (as the
    /// command task makes them), keep their mementos: undoing a destroy brings box0 back at its
    /// place, and the clone list makes its clone.
    /// </summary>
    [Fact]
    public void ViewerCommandsMadeFromTheirJsonKeepTheirMementos()
    {
        Harness.Start("view");
        Placement box = ByUid("box0");
        string id = box.ID;
        Func<string, string, BaseCommand> fromJson = (name, json) =>
        {
            Type type = Type.GetType("QuameLor.Cmd" + name + ", Assembly-CSharp");
            BaseCommand made = (BaseCommand)Activator.CreateInstance(type);
            made.FromJson(JsonMapper.ToObject(json));
            return made;
        };

        NoExceptionWhile(() =>
        {
            BaseCommand destroy = fromJson("DestroyObject", new QuameLor.CmdDestroyObject(box).ToJson());
            destroy.Execute();
            Assert.Null(ObjectManager.Instance.FindObject(id));
            destroy.UnExecute();
            Assert.Equal(new Vector3(2, 0, 3), ObjectManager.Instance.FindObject(id).transform.position);
            Assert.Contains("\"mem\":{\"type\":3", destroy.ToJson());

            Type listType = Type.GetType("QuameLor.CmdDestroyObjectList, Assembly-CSharp");
            BaseCommand made = (BaseCommand)Activator.CreateInstance(listType, new List<BaseObject> { ObjectManager.Instance.FindObject(id) });
            BaseCommand destroyList = fromJson("DestroyObjectList", made.ToJson());
            destroyList.Execute();
            Assert.Null(ObjectManager.Instance.FindObject(id));
            destroyList.UnExecute();
            Assert.Equal(new Vector3(2, 0, 3), ObjectManager.Instance.FindObject(id).transform.position);

            fromJson("CloneObjectList", "{\"cmd\":\"CLoneObjectList\",\"pID\":\"1\",\"idx0\":{\"id\":\"c1\",\"mem\":{\"type\":3,\"id\":\"" + id
                + "\",\"pID\":\"1\",\"bID\":\"P1\",\"name\":\"Object\",\"pos\":\"2,0,3\",\"rot\":\"0,0,0,1\",\"scl\":\"1,1,1\",\"receiveData\":\"False\"}}}").Execute();
            Assert.NotNull(ObjectManager.Instance.FindObject<Placement>("c1"));
        });
    }

    /// <summary>The viewer's bundle change to an id the library lacks is logged and leaves box0 with its bundle.</summary>
    [Fact]
    public void ViewerBundleChangeToAnUnknownIdLeavesThePlacementsBundle()
    {
        Harness.Start("view");
        QuameLor.CmdChangePlacementBundle change = new QuameLor.CmdChangePlacementBundle();
        change.FromJson(JsonMapper.ToObject("{\"uid\":\"box0\",\"bundleId\":\"NoSuchBundle\"}"));

        List<string> errors = NoExceptionWhile(change.Execute);

        Assert.Contains(errors, e => e.Contains("NoSuchBundle"));
        Assert.Equal("P1", ByUid("box0").BundleObj.id);
    }
}
