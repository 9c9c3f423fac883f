using System;
using System.IO;
using System.Linq;
using Dranonor;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The shipped prefabs of the walls' length labels, a placemark text's help link, and a placement's
/// data and alarm boards, each reached the way the start reaches it.
/// </summary>
public class BoardTests
{
    /// <summary>
    /// In the editor, on a scene that opens inside its building, both wall-drawing tools run their
    /// frames with no error, and each wall of the plan gets its length label.
    /// </summary>
    [Fact]
    public void TheWallToolsRunInsideABuildingAndLabelEachWallsLength()
    {
        JsonData scene = JsonMapper.ToObject(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "scene_rooms.json")));
        scene["enterBuilding"] = "true";
        string file = Path.Combine(Path.GetTempPath(), "boards_inside_" + Guid.NewGuid().ToString("N") + ".json");
        File.WriteAllText(file, scene.ToJson());
        try
        {
            Harness.Start("edit", file);
            Harness.NoErrorsWhile(() =>
            {
                Harness.Send("SetCommand {\"cmd\":\"ChangeState\",\"name\":\"DrawNormalWallState\"}");
                Harness.Send("SetCommand {\"cmd\":\"ChangeState\",\"name\":\"DrawRectWallState\"}");
            });
            string[] labels = Util.GetWallTextCanvas().GetComponentsInChildren<Text>(true).Select(t => t.text).OrderBy(t => t).ToArray();
            Assert.Equal(new[] { "3.0m", "3.0m", "4.0m", "4.0m" }, labels);
        }
        finally
        {
            // The scene's "enterBuilding" stays with the loader (and the app's start inside) for the scenes loaded after it.
            SceneLoader.EnterBuilding = false;
            SceneLoader.FirstInside = false;
            File.Delete(file);
        }
    }

    /// <summary>
    /// Two placemarks' texts given link titles each show one help button with its title, however
    /// often the text is set; a click on the link runs its commands.
    /// </summary>
    [Fact]
    public void PlacemarkTextsWithLinkTitlesShowOneHelpButtonEachThatRunsItsCommands()
    {
        Harness.Start("view");
        Harness.NoErrorsWhile(() =>
        {
            Harness.Send("SetCommand [{\"cmd\":\"CreatePlacemark\",\"placemarkId\":\"pm1\",\"uid\":\"box0\",\"templateName\":\"template_text\"},"
                + "{\"cmd\":\"CreatePlacemark\",\"placemarkId\":\"pm2\",\"templateName\":\"template_text\",\"type\":\"World\",\"presetPos\":[1,2,3]}]");
            for (int i = 0; i < 2; i++)
                Harness.Send("SetCommand {\"cmd\":\"SetPlacemarkProperty\",\"placemarkId\":\"pm1\",\"widgetName\":\"text\",\"property\":\"JsonText\",\"value\":"
                    + "{\"text\":\"Pump 1\",\"linkTitle\":\"Manual\",\"cmds\":{\"cmd\":\"SetPosition\",\"uid\":\"box0\",\"pos\":[5,0,6]}}}");
            Harness.Send("SetCommand {\"cmd\":\"SetPlacemarkProperty\",\"placemarkId\":\"pm2\",\"widgetName\":\"text\",\"property\":\"JsonText\",\"value\":{\"text\":\"Pump 2\",\"linkTitle\":\"Help\"}}");

            Button link = null;
            foreach (string id in new[] { "pm1", "pm2" })
            {
                Text text = PlacemarkManager.Instance.PlacemarkDict[id].GetText("text");
                Button[] buttons = text.GetComponentsInChildren<Button>(true);
                Assert.Single(buttons);
                Assert.Equal(id == "pm1" ? "Manual" : "Help", buttons[0].transform.GetChild(0).GetComponent<Text>().text);
                if (link == null) link = buttons[0];
            }
            Harness.Click(link.gameObject);
            Assert.Equal(new Vector3(5, 0, 6), UserObjectManager.Instance.FindObject("box0").transform.position);
        });
    }

    /// <summary>
    /// In the viewer, a page script reads a placement's live values (published to the broker) from
    /// its monitor data and opens its data board and alarm board with them.
    /// </summary>
    [Fact]
    public void AScriptOpensAPlacementsDataAndAlarmBoardsWithItsLiveValues()
    {
        WebServerTests.RequireBroker();
        string topic = "boards-" + Guid.NewGuid().ToString("N");
        JsonData settings = JsonMapper.ToObject(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "settings.json")));
        settings["sceneId"] = topic;
        settings["mqEnable"] = true;
        settings["mqtt"] = WebServerTests.BrokerHost;
        settings["mqPort"] = WebServerTests.BrokerPort;
        settings["scriptLanguageName"] = "Jurassic";
        try
        {
            Harness.Start("view", null, settings.ToJson());
            MonitorData md = ((Placement)UserObjectManager.Instance.FindObject("box0")).GetOrCreateMonitorData();
            WebServerTests.Publish(topic, "{\"type\":\"temp\",\"objectid\":\"box0\",\"data\":21.5}");
            WebServerTests.Publish(topic, "{\"type\":\"告警\",\"objectid\":\"box0\",\"data\":\"too hot\"}");
            Assert.True(WebServerTests.RunFramesUntil(() => md.RealTimeData.Count == 2), "the broker's values did not reach the monitor data");

            Harness.NoErrorsWhile(() => Harness.Send("LoadScriptString "
                // The script engine reads no member of a generic type (a KeyValuePair) itself: the script reads them by reflection.
                + "function get(o, name) { return o.GetType().GetProperty(name).GetValue(o, null); }"
                + " var md = _userObjectManager_.FindObject('box0').MonitorDatas, d = md.RealTimeData, v = {};"
                + " for (var i = 0; i < d.length; i++) v[get(d[i], 'Key')] = get(d[i], 'Value');"
                + " md.ShowBoard(true, '0', 'box0', 'temp ' + v.temp, 'temp'); md.ShowAlarmBoard(true, 'box0', v['告警']);"));

            Transform ui = GUIManager.Instance.UIRoot.transform;
            DataPointPanel board = ui.GetComponentInChildren<DataPointPanel>();
            AlarmPanel alarm = ui.GetComponentInChildren<AlarmPanel>();
            Assert.True(md.BoardSate && md.isAlarm);
            Assert.Equal(new[] { "box0", "temp 21.5" }, board.Texts.Select(t => t.text));
            Assert.Equal(new[] { "box0", "too hot" }, alarm.Texts.Select(t => t.text));
        }
        finally
        {
            if (QuameLor.WebServer.Instance != null) QuameLor.WebServer.Instance.Disconnect();
            UserInfo.mqEnable = false;
            UserInfo.mqtt = string.Empty;
            UserInfo.mqPort = 1883;
            UserInfo.usedScriptLanguageName = "Scropio";
        }
    }
}
