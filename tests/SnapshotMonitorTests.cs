using System;
using System.IO;
using Dranonor;
using LitJson;
using UnityEngine;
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
}
