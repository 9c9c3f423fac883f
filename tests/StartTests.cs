/*
 * Tests that start the editor or viewer through Harness, drive it with page commands sent as
 * "SetCommand" lines, and read the saved scene back through "GetInfo SceneJson", which arrives
 * wrapped in a uModel.GetInfoCallbackFunc call. Each test calls Harness.Start for its own mode.
 * Tests that change static settings put them back in finally blocks, so a failed assertion still
 * leaves them reset for the next test.
 */
using System;
using System.IO;
using Dranonor;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void EditorLoadsTheShippedSceneAndItsSavedJsonHoldsWhatCommandsDid()
    {
        // box0 is looked up by uid through UserObjectManager, and its ID is then resolved as a
        // Placement through ObjectManager, so both registries must hold it.
        Harness.Start("edit", "scene.json");
        Assert.NotNull(ObjectManager.Instance.FindObject<Placement>(UserObjectManager.Instance.FindObject("box0").ID));

        // CreatePlacement is sent as a JSON array and the next two commands as single objects;
        // SetCommand must take both forms.
        Harness.Send("SetCommand [{\"cmd\":\"CreatePlacement\",\"id\":\"box1\",\"uid\":\"box1\",\"bundleId\":\"P1\",\"pos\":[1,0,2]}]");
        Harness.Send("SetCommand {\"cmd\":\"SetPosition\",\"uid\":\"box1\",\"pos\":[3,0,4]}");
        Harness.Send("SetCommand {\"cmd\":\"Destroy\",\"uid\":\"box0\"}");
        string page = Harness.SendAndCapture("GetInfo SceneJson");

        Assert.StartsWith("uModel.GetInfoCallbackFunc(", page);
        Assert.Contains("box1", page);
        // SetPosition must have replaced the created position [1,0,2], since only "3,0,4" is
        // expected in the saved page.
        Assert.Contains("3,0,4", page);
        Assert.DoesNotContain("box0", page);
    }

    [Fact]
    public void ViewerLoadsTheShippedSceneAndItsSavedJsonHoldsWhatCommandsDid()
    {
        // No scene file is named here, yet box0 must exist, so the viewer loads the shipped scene
        // on its own.
        Harness.Start("view");
        Assert.NotNull(UserObjectManager.Instance.FindObject("box0"));

        Harness.Send("SetCommand [{\"cmd\":\"CreatePlacement\",\"id\":\"box1\",\"uid\":\"box1\",\"bundleId\":\"P1\",\"pos\":[1,0,2]}]");
        Harness.Send("SetCommand {\"cmd\":\"SetPosition\",\"uid\":\"box1\",\"pos\":[3,0,4]}");
        Harness.Send("SetCommand {\"cmd\":\"Destroy\",\"uid\":\"box0\"}");
        string page = Harness.SendAndCapture("GetInfo SceneJson");

        Assert.StartsWith("uModel.GetInfoCallbackFunc(", page);
        Assert.Contains("box1", page);
        Assert.Contains("3,0,4", page);
        Assert.DoesNotContain("box0", page);
    }

    /// <summary>
    /// The editor started without a scene (and without the auto-created person) makes a building
    /// with one floor, named in the interface language: English for "en", Chinese by default.
    /// </summary>
    [Theory]
    [InlineData(",\"language\":\"en\"", "Main Building", "Floor One")]
    [InlineData("", "主建筑", "一层")]
    public void TheEditorsFirstBuildingAndFloorAreNamedInTheInterfaceLanguage(string language, string building, string floor)
    {
        try
        {
            // The settings become {"enableAutoCreatePeople":false} in the default case, or gain
            // ,"language":"en" when the data row supplies it.
            Harness.Start("edit", null, "{\"enableAutoCreatePeople\":false" + language + "}");

            Building only = Assert.Single(World.current.buildingList);
            Assert.Equal(building, only.name);
            Assert.Equal(floor, Assert.Single(only.planList).name);
        }
        finally
        {
            // The setting is static and would otherwise stay off for later tests.
            UserInfo.enableAutoCreatePeople = true;
        }
    }

    [Fact]
    public void AMistypedMethodIsReportedAndTheNextLineStillRuns()
    {
        Harness.Start("edit", "scene.json");
        string errors = string.Empty;
        Application.LogCallback onLog = (message, stack, type) =>
        {
            // Only errors are kept, so warnings or info lines cannot satisfy the assertion below.
            if (type == LogType.Error) errors += message + "\n";
        };
        Application.logMessageReceived += onLog;
        string page;
        try
        {
            // "GetInfoo" names no method, so nothing is captured and the logged error must name
            // it.
            page = Harness.SendAndCapture("GetInfoo SceneJson");
        }
        finally
        {
            Application.logMessageReceived -= onLog;
        }
        Assert.Equal(string.Empty, page);
        Assert.Contains("GetInfoo", errors);

        // A correct line right after the bad one still answers, so the failed line did not stop
        // command handling.
        Assert.Contains("box0", Harness.SendAndCapture("GetInfo SceneJson"));
    }

    /// <summary>
    /// With Jurassic as the script language, the viewer's InitScriptFilesInWeb runs config.js, which
    /// lists the scripts in _jsManager_.loadScriptArrayInstance, then the script it lists.
    /// </summary>
    [Fact]
    public void TheViewersScriptConfigRunsTheScriptItLists()
    {
        // A fresh folder under the temp path keeps runs from reading each other's scripts.
        string assets = Path.Combine(Path.GetTempPath(), "starttests_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(assets, "Scripts"));
        File.WriteAllText(Path.Combine(assets, "Scripts", "config.js"), "_jsManager_.loadScriptArrayInstance = ['one.js'];");
        File.WriteAllText(Path.Combine(assets, "Scripts", "one.js"), "var oneLoaded = 1;");
        try
        {
            Harness.Start("view", null, """{"scriptLanguageName":"Jurassic"}""");
            // This is set after Start, so only the coroutine started below reads config.js and
            // one.js from the temp folder.
            Application.streamingAssetsPath = assets;

            Harness.NoErrorsWhile(() =>
            {
                // The coroutine advances only as frames run, which is why frames are run inside
                // the error check.
                BaseApp.Instance.StartCoroutine(((QuameLor.ViewApp)BaseApp.Instance).InitScriptFilesInWeb());
                EngineLoop.RunFrames(Harness.FramesPerLine);
            });

            // oneLoaded is defined only by one.js, so its value shows the listed script ran after
            // config.js.
            Assert.Equal(1, Convert.ToInt32(JSManager.Instance.engine.GetGlobalValue("oneLoaded")));
        }
        finally
        {
            Application.streamingAssetsPath = null;
            UserInfo.usedScriptLanguageName = "Scropio";
            Directory.Delete(assets, true);
        }
    }
}
