using System;
using System.Globalization;
using System.IO;
using System.Text.Json;
using Dranonor;
using LitJson;
using Version = GallaTo.Export.Version;
using UnityEngine;
using Xunit;

/// <summary>
/// The exports the editor offers, each run through its own entry point on a loaded scene
/// (data/export_scene.json: building bd1, floor fp1 with four straight walls closing room 14,
/// the outer room 15 that is not built, and placement box1 of bundle P1 inside room 14).
/// The page's commands write the DCV files under the data folder; the bake button hands the
/// ExportToMax text to the page.
/// </summary>
public class ExportTests
{
    const string Scene = "export_scene.json";

    // Starts the editor on the scene and points the data folder, under which the DCV exports
    // write, at a fresh temporary folder.
    static string StartWithTempDataFolder()
    {
        Harness.Start("edit", Scene);
        string root = Path.Combine(Path.GetTempPath(), "export-tests-" + Guid.NewGuid().ToString("N"));
        Application.dataPath = Path.Combine(root, "data");
        return root;
    }

    static JsonElement ReadSingleExport(string folder)
    {
        Assert.True(Directory.Exists(folder), "no export folder " + folder);
        string[] files = Directory.GetFiles(folder, "*.json");
        Assert.Single(files);
        return JsonDocument.Parse(File.ReadAllText(files[0])).RootElement.Clone();
    }

    static bool IsWallOf(JsonElement entry, string floorId)
    {
        return entry.TryGetProperty("_PARENT_", out JsonElement parent) && parent.GetString() == floorId
            && entry.TryGetProperty("_EXTEND_", out JsonElement extend)
            && extend.TryGetProperty("IsWall", out JsonElement isWall) && isWall.GetBoolean();
    }

    // What every DCV export of the scene's building holds: the floor under the building, the
    // walls on the floor, the built room and the placement, and the version stamp.
    static void AssertBuildingContent(JsonElement export, string version)
    {
        Assert.Equal("_bd1", export.GetProperty("_fp1").GetProperty("_PARENT_").GetString());
        Assert.Contains(export.EnumerateObject(), e => IsWallOf(e.Value, "_fp1"));
        Assert.Equal("_fp1", export.GetProperty("_14").GetProperty("_PARENT_").GetString());
        Assert.False(export.TryGetProperty("_15", out _), "the room that is not built was exported");
        JsonElement box = export.GetProperty("box1");
        Assert.Equal("Box", box.GetProperty("_PRODUCT_").GetString());
        Assert.Contains(box.GetProperty("_PARENT_").GetString(), new[] { "_14", "_fp1" });
        Assert.Equal(7, box.GetProperty("_MANUAL_").GetArrayLength());
        Assert.Equal(version, export.GetProperty("VERSIONINFO").GetProperty("Version").GetString());
    }

    [Theory]
    [InlineData(Version.Versions.Ver3, "3.0")]
    [InlineData(Version.Versions.Ver4, "4.0")]
    [InlineData(Version.Versions.VerGALVORIO, "4.0")]
    public void DcvExportCommandWritesTheWholeSceneToAFile(Version.Versions version, string stamp)
    {
        string root = StartWithTempDataFolder();
        Version.Versions old = Version.CurVer;
        Version.CurVer = version;
        try
        {
            Harness.Send("SetCommand {\"cmd\":\"ExportToDCVToLocalFile\"}");

            JsonElement export = ReadSingleExport(Path.Combine(root, "Export"));
            AssertBuildingContent(export, stamp);
            // The whole scene: the building sits under the park, which is the scene.
            Assert.Equal("Sample", export.GetProperty("_bd1").GetProperty("_PARENT_").GetString());
            Assert.Equal("Park", export.GetProperty("Sample").GetProperty("CLSID").GetString());
        }
        finally
        {
            Version.CurVer = old;
            Directory.Delete(root, true);
        }
    }

    [Fact]
    public void BuildingsOnlyExportCommandWritesTheBuildingsWithoutTheParkToAFile()
    {
        string root = StartWithTempDataFolder();
        try
        {
            Harness.Send("SetCommand {\"cmd\":\"ExportOnlyBuildingsToDCVToLocalFile\"}");

            JsonElement export = ReadSingleExport(Path.Combine(root, "data", "Export"));
            AssertBuildingContent(export, "3.0");
            Assert.False(export.GetProperty("_bd1").TryGetProperty("_PARENT_", out _));
            Assert.False(export.TryGetProperty("Sample", out _), "the park was exported");
        }
        finally
        {
            Directory.Delete(root, true);
        }
    }

    [Fact]
    public void BakeExportHoldsTheWallsRoomAndPlacementWithTheirBundleIndex()
    {
        Harness.Start("edit", Scene);

        // What the setting panel's bake button hands to the page's bakingScene.
        JsonElement export = JsonDocument.Parse(BaseApp.Instance.ExportToMax()).RootElement;

        Assert.Equal("bd1", export.GetProperty("fp1").GetProperty("prt").GetString());
        Assert.Contains(export.EnumerateObject(), e => e.Value.ValueKind == JsonValueKind.Object
            && e.Value.TryGetProperty("CID", out JsonElement cid) && cid.GetString() == "mesh墙"
            && e.Value.GetProperty("prt").GetString() == "fp1" && e.Value.GetProperty("mesh").GetArrayLength() > 1);
        Assert.Equal("fp1", export.GetProperty("14").GetProperty("prt").GetString());
        Assert.False(export.TryGetProperty("15", out _), "the room that is not built was exported");

        JsonElement box = export.GetProperty("box1");
        Assert.Equal("fp1", box.GetProperty("prt").GetString());
        string[] bundles = export.GetProperty("world").GetProperty("bidlist").GetString().Split(',');
        Assert.Equal("P1", bundles[box.GetProperty("BId").GetInt32()]);
    }

    [Fact]
    public void BakeExportKeepsAPlacementHiddenInTheSceneMarkedAsHidden()
    {
        string scene = Path.Combine(Path.GetTempPath(), "export-tests-hidden-" + Guid.NewGuid().ToString("N") + ".json");
        string text = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", Scene));
        File.WriteAllText(scene, text.Replace("\"displaySetting\":{}", "\"displaySetting\":{\"hidden\":[\"box1\"]}"));
        try
        {
            Harness.Start("edit", scene);

            JsonElement export = JsonDocument.Parse(BaseApp.Instance.ExportToMax()).RootElement;

            Assert.Equal("小品hide", export.GetProperty("box1").GetProperty("CID").GetString());
        }
        finally
        {
            File.Delete(scene);
        }
    }

    /// <summary>
    /// On a machine whose decimal separator is a comma, the scene's floor offset "3.000" still
    /// puts floor fp1 3 above its building in the bake export, and the export tree's floor reads
    /// it as 3 too.
    /// </summary>
    [Fact]
    public void FloorOffsetReadsTheSameOnAMachineWithADecimalComma()
    {
        CultureInfo old = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Harness.Start("edit", Scene);
            JsonElement export = JsonDocument.Parse(BaseApp.Instance.ExportToMax()).RootElement;
            Assert.Equal("(0, 3, 0)", export.GetProperty("fp1").GetProperty("pos").GetString());

            GLTFExport.Json.FloorPlan plan = new GLTFExport.Json.FloorPlan();
            plan.LoadJson(JsonMapper.ToObject("{\"name\":\"F1\",\"offset\":\"3.000\"}"));
            Assert.Equal(3f, plan.Position.y);
        }
        finally
        {
            CultureInfo.CurrentCulture = old;
        }
    }
}
