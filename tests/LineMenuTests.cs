using System;
using System.IO;
using System.Linq;
using Dranonor;
using GallaTo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The editor's menus for lines and their points: a curve line, a curve-line point, a
/// route, a pipe, a leak-water line and a line point, each selected by the page, bring up their
/// menu from the shipped PopupMenuPanel prefab, and the route's menu sets its user id.
/// </summary>
public class LineMenuTests
{
    /// <summary>The page's selection of one object, with whatever was selected before it.</summary>
    static void Select(string id)
    {
        string old = string.Join(",", Selector.Instance.SelectedList.Select(o => "\"" + o.ID + "\""));
        Harness.Send("SetCommand {\"cmd\":\"SelectList\",\"oldObjList\":[" + old + "],\"newObjList\":[\"" + id + "\"]}");
    }

    /// <summary>The names of MiniMenu's menus that are up.</summary>
    static string[] MenusUp()
    {
        return MiniMenu.Instance.GetComponentsInChildren<BaseMenu>(true).Where(m => m.gameObject.activeSelf)
            .Select(m => m.name).ToArray();
    }

    static Transform Menu(string name)
    {
        return MiniMenu.Instance.transform.Find(name);
    }

    /// <summary>
    /// Selected one at a time, a curve line, one of its points, a route, a pipe, a leak-water line
    /// (its route menu hands it over to its own once a segment is picked) and a line point each
    /// bring up their menu, with its buttons, and the move handle, and nothing is logged as an error.
    /// </summary>
    [Fact]
    public void EachLineAndPointBringsUpItsMenuAndTheMoveHandle()
    {
        Harness.Start("edit", "data/linemenu_scene.json");
        Harness.Send("SetCommand {\"cmd\":\"EditLines\",\"lineDatas\":[{\"id\":\"L1\",\"pts\":[{\"id\":\"p1\",\"name\":\"A\",\"pos\":[0,0,0]},{\"id\":\"p2\",\"name\":\"B\",\"pos\":[4,0,0]}]}]}");
        string clPoint = ObjectManager.Instance.FindObject<CurveLine>("cl1").Points[1].ID;
        var expected = new[] {
            new[] { "cl1", "CurvelineMenu" }, new[] { clPoint, "CurvelinePointMenu" }, new[] { "r1", "RouteMenu" },
            new[] { "pl1", "PiplineMenu" }, new[] { "lw1", "LeakWaterLineMenu" }, new[] { "p1", "PosPointMenu" } };

        Harness.NoErrorsWhile(() =>
        {
            foreach (string[] e in expected)
            {
                Select(e[0]);
                Assert.Equal(new[] { e[1] }, MenusUp());
                Assert.True(Menu(e[1] + "/menu").gameObject.activeSelf, e[1] + "'s buttons are not up");
                Assert.True(SimpleHandle.Instance.enabled, "no move handle for " + e[0]);
            }
        });
    }

    /// <summary>
    /// A route's user id typed into its menu's parameter panel (opened by the menu's own toggle)
    /// is the route's uid in the saved scene.
    /// </summary>
    [Fact]
    public void RouteMenuSetsTheRoutesUserId()
    {
        Harness.Start("edit", "data/linemenu_scene.json");
        Harness.NoErrorsWhile(() =>
        {
            Select("r1");
            Harness.Click(Menu("RouteMenu/menu/tgl_param").gameObject);
            Harness.Type(Menu("RouteMenu/panelParam/txt_userID/input").GetComponent<InputField>(), " route-A ");
        });
        Assert.Equal("route-A", SceneModelTests.SavedScene()["objects"]["0"]["plan"]["1"]["routes"]["r1"]["uid"].ToString());
    }

    /// <summary>
    /// A line point's rename field (opened by the menu's own toggle) renames it to a name no other
    /// point of its line holds, and the line's path takes it; the other point's name shows the hint
    /// and renames nothing.
    /// </summary>
    [Fact]
    public void PosPointMenuRenamesToAFreeNameOnly()
    {
        Harness.Start("edit", "data/linemenu_scene.json");
        Harness.Send("SetCommand {\"cmd\":\"EditLines\",\"lineDatas\":[{\"id\":\"L1\",\"pts\":[{\"id\":\"p1\",\"name\":\"A\",\"pos\":[0,0,0]},{\"id\":\"p2\",\"name\":\"B\",\"pos\":[4,0,0]}]}]}");
        PosPoint p1 = ObjectManager.Instance.FindObject<PosPoint>("p1");
        Harness.NoErrorsWhile(() =>
        {
            Select("p1");
            Harness.Click(Menu("PosPointMenu/menu/tgl_rename").gameObject);
            InputField field = Menu("PosPointMenu/panelRename/InputField").GetComponent<InputField>();
            GameObject hints = Menu("PosPointMenu/panelRename/Hints").gameObject;

            Harness.Type(field, "Gate");
            Assert.False(hints.activeSelf);
            Assert.Equal("Gate", p1.name);
            Assert.Equal("Gate", LineTool.Instance.GetLinePath("L1").points[0].name);

            Harness.Type(field, "B");
            Assert.True(hints.activeSelf);
            Assert.Equal("Gate", p1.name);
        });
    }

    /// <summary>
    /// A pipe's user id typed in the property panel that another object holds (box0) is refused and
    /// the field goes back to the pipe's own id when the user goes straight on to the radius field.
    /// </summary>
    [Fact]
    public void PropertyPanelUserIdTakenElsewhereRevertsWhenTheNextFieldIsFocused()
    {
        Harness.Start("edit", "data/linemenu_scene.json");
        Select("pl1");
        BaseApp.Instance.ShowPropPanel(true);
        object warper = GallaTo.PropWarper.GetPropWarper(ObjectManager.Instance.FindObject<PipeLine>("pl1"));
        System.Func<string, string> field = member => Language.get(((PropAttribute)warper.GetType().GetProperty(member).GetCustomAttributes(typeof(PropAttribute), false)[0]).Title);
        try
        {
            GUI.FocusControl(field("UserID"));
            GallaTo.PropPanel.Instance.DrawPanel();
            warper.GetType().GetProperty("UserID").SetValue(warper, "box0");
            GallaTo.PropPanel.Instance.DrawPanel();
            GUI.FocusControl(field("Rauis"));
            GallaTo.PropPanel.Instance.DrawPanel();
            GallaTo.PropPanel.Instance.DrawPanel();
        }
        finally
        {
            GUI.FocusControl(string.Empty);
        }
        Assert.Equal(string.Empty, warper.GetType().GetProperty("UserID").GetValue(warper));
    }

    /// <summary>
    /// A leak-water line's alarm length changes only when one is typed: opening and closing the
    /// panel of lw1 (one segment, sqrt(17) long, shown as 4.12) leaves it exact; lw2 (segments 4
    /// and 5), shown after it and its panel not opened, keeps its first length when its second
    /// segment is picked; a length typed in the panel is the segment's.
    /// </summary>
    [Fact]
    public void LeakWaterLineMenuChangesTheAlarmLengthOnlyWhenTyped()
    {
        string scene = Path.Combine(Path.GetTempPath(), "linemenu-leak-" + Guid.NewGuid().ToString("N") + ".json");
        File.WriteAllText(scene, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "linemenu_scene.json")).Replace(
            "\"col\":\"0 0 1 1\"}}", "\"col\":\"0 0 1 1\"},\"lw2\":{\"name\":\"LeakWaterLine\",\"clsId\":24,\"pos\":\"0,0,0\",\"path\":[\"0 0 8\",\"4 0 8\",\"4 0 13\"],\"col\":\"0 0 1 1\"}}"));
        try
        {
            Harness.Start("edit", scene);
            LeakWaterLine lw1 = ObjectManager.Instance.FindObject<LeakWaterLine>("lw1");
            LeakWaterLine lw2 = ObjectManager.Instance.FindObject<LeakWaterLine>("lw2");
            float exact = lw1.GetAlarmLengthBySegIndex(0);
            GameObject toggle = Menu("LeakWaterLineMenu/menu/tgl_param").gameObject;
            Harness.NoErrorsWhile(() =>
            {
                Select("lw1");
                Harness.Click(toggle);
                Harness.Click(toggle);
                Assert.Equal(exact, lw1.GetAlarmLengthBySegIndex(0));

                Select("lw2");
                lw2.SegmentSelectedIndex = 1; // the user's pick of its second segment
                EngineLoop.RunFrames(Harness.FramesPerLine);
                Assert.Equal(4f, lw2.GetAlarmLengthBySegIndex(0));

                Harness.Click(toggle);
                Harness.Type(Menu("LeakWaterLineMenu/panelParam/txt_warmlen/input").GetComponent<InputField>(), "6.5");
                Harness.Click(toggle);
                Assert.Equal(6.5f, lw2.GetAlarmLengthBySegIndex(1));
            });
        }
        finally
        {
            File.Delete(scene);
        }
    }
}
