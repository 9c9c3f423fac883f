using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Dranonor;
using UnityEngine;
using Xunit;

/// <summary>
/// Panels, menus and widgets: the panels the editor and the viewer make at start, the property
/// panel's edit of a selected object, a prompt shown and taken down, and the panels' layout when
/// the screen changes.
/// </summary>
public class PanelTests
{
    /// <summary>
    /// Runs the job with no error or exception logged (Harness.NoErrorsWhile), the GUI's focus given up after.
    /// </summary>
    static void NoErrorsWhile(Action job)
    {
        try
        {
            Harness.NoErrorsWhile(job);
        }
        finally
        {
            GUI.FocusControl(string.Empty);
        }
    }

    /// <summary>The engine's GUI pass: GUIManager draws the enabled panels by depth.</summary>
    static void GuiPass()
    {
        GUIManager.Instance.SendMessage("OnGUI");
    }

    /// <summary>
    /// Edits a row of the property panel as the user does: focus its field, type (the text its
    /// field gives back), click away. The passes draw the property panel as GUIManager does while
    /// its tab is open (the tab is a click, which a headless player has not).
    /// </summary>
    static void EditPropertyRow(object warper, string member, object typed)
    {
        PropertyInfo prop = warper.GetType().GetProperty(member);
        PropAttribute row = (PropAttribute)prop.GetCustomAttributes(typeof(PropAttribute), false)[0];
        GallaTo.PropPanel panel = GallaTo.PropPanel.Instance;

        GUI.FocusControl(Language.get(row.Title));
        panel.DrawPanel();
        prop.SetValue(warper, typed);
        panel.DrawPanel();
        GUI.FocusControl(string.Empty);
        panel.DrawPanel();
    }

    [Fact]
    public void EditorStartsWithItsPanelsMadeAndDrawable()
    {
        EngineLoop.Reset();
        NoErrorsWhile(() =>
        {
            Harness.Start("edit", "scene.json");
            EngineLoop.RunFrames(100);
            GuiPass();

            Assert.NotNull(GUIManager.Instance);
            Assert.NotNull(GallaTo.MainPanel.Instance);
            Assert.NotNull(GallaTo.CatalogPanel.Instance);
            Assert.NotNull(ToolBoxPanel.Instance);
            Assert.NotNull(GallaTo.PropPanel.Instance);
            Assert.NotNull(GallaTo.UndoPanel.Instance);
            Assert.NotNull(PromptPanel.Instance);
            Assert.NotNull(TooltipPanel.Instance);
            Assert.NotNull(InfoPushPanel.Instance);
            Assert.NotNull(AlertPanel.Instance);
            Assert.NotNull(GallaTo.AutoSavePanel.Instance);
        });
    }

    [Fact]
    public void ViewerStartsWithItsPanelsMadeAndDrawable()
    {
        EngineLoop.Reset();
        NoErrorsWhile(() =>
        {
            Harness.Start("view");
            EngineLoop.RunFrames(100);
            GuiPass();

            Assert.NotNull(GUIManager.Instance);
            Assert.NotNull(QuameLor.LevelPanel.Instance);
            Assert.NotNull(Switch3DPanel.Instance);
            Assert.NotNull(PromptPanel.Instance);
            Assert.NotNull(TooltipPanel.Instance);
            Assert.NotNull(InfoPushPanel.Instance);
            Assert.NotNull(AlertPanel.Instance);
            Assert.NotNull(SearchPage.Instance);
        });
    }

    [Fact]
    public void PropertyPanelSetsTheSelectedPlacementsUserIdWhenItsFieldLosesFocus()
    {
        Harness.Start("edit", "scene.json");
        NoErrorsWhile(() =>
        {
            Placement box = (Placement)UserObjectManager.Instance.FindObject("box0");
            Harness.Select(box.ID);
            BaseApp.Instance.ShowPropPanel(true);

            object warper = GallaTo.PropWarper.GetPropWarper(box);
            Assert.Equal("box0", warper.GetType().GetProperty("UserID").GetValue(warper));
            EditPropertyRow(warper, "UserID", " crate7 ");

            Assert.Equal("crate7", box.UserID);
            Assert.Same(box, UserObjectManager.Instance.FindObject("crate7"));
        });
    }

    [Theory]
    [InlineData("box0", "box1", true)]   // held by another object: refused, with a notice
    [InlineData("  ", "", false)]        // blank: the custom ID is cleared
    public void PropertyPanelUserIdEditRefusesATakenIdAndClearsOnBlank(string typed, string kept, bool notice)
    {
        Harness.Start("edit", "scene.json");
        Harness.Send("SetCommand [{\"cmd\":\"CreatePlacement\",\"id\":\"box1\",\"uid\":\"box1\",\"bundleId\":\"P1\",\"pos\":[1,0,2]}]");
        NoErrorsWhile(() =>
        {
            BaseObject other = UserObjectManager.Instance.FindObject("box0");
            Placement box = (Placement)UserObjectManager.Instance.FindObject("box1");
            Harness.Select(box.ID);
            BaseApp.Instance.ShowPropPanel(true);

            object warper = GallaTo.PropWarper.GetPropWarper(box);
            EditPropertyRow(warper, "UserID", typed);

            Assert.Equal(kept, box.UserID);
            Assert.Same(other, UserObjectManager.Instance.FindObject("box0"));
            Assert.Equal(notice, InfoPushPanel.Instance.gameObject.activeSelf);
            if (notice)
            {
                Assert.Equal(kept, warper.GetType().GetProperty("UserID").GetValue(warper));
                Assert.NotNull(other.GetComponent<ColorFlash>());
            }
        });
    }

    /// <summary>
    /// A row added in the multi-selection menu's property panel, given only a value, writes the
    /// property under the row's default key to both placements; removing that row removes it again.
    /// </summary>
    [Fact]
    public void PropertyPanelRemovesANewRowGivenOnlyAValueFromTheSelectedPlacements()
    {
        Harness.Start("edit", "scene.json");
        Harness.Send("SetCommand [{\"cmd\":\"CreatePlacement\",\"id\":\"box1\",\"uid\":\"box1\",\"bundleId\":\"P1\",\"pos\":[1,0,2]}]");
        Harness.Select("box0", "box1");
        GallaTo.MuiltObjMenu menu = GallaTo.MiniMenu.Instance.GetComponentInChildren<GallaTo.MuiltObjMenu>(true);
        Transform panel = menu.transform.Find("panelProperty");
        BaseObject box0 = UserObjectManager.Instance.FindObject("box0");
        BaseObject box1 = UserObjectManager.Instance.FindObject("box1");
        string key = Language.get("属性");
        NoErrorsWhile(() =>
        {
            Harness.Click(menu.transform.Find("menu/tgl_property").gameObject);
            Harness.Click(panel.Find("btn_add").gameObject);
            Transform row = panel.Find("items").GetChild(0);
            Harness.Type(row.Find("Value").GetComponent<UnityEngine.UI.InputField>(), "5");
            Assert.Equal("5", box0.propertyDict[key]);

            Harness.Click(row.gameObject);
            Harness.Click(panel.Find("btn_sub").gameObject);
        });
        Assert.False(box0.propertyDict.ContainsKey(key), "the property stayed on box0");
        Assert.False(box1.propertyDict.ContainsKey(key), "the property stayed on box1");
        Assert.Equal(0, panel.Find("items").childCount);
    }

    /// <summary>
    /// The page's SaveScene takes the scene's picture and opens the save panel.
    /// </summary>
    [Fact]
    public void SaveSceneOpensTheSavePanel()
    {
        Harness.Start("edit", "scene.json");
        Assert.False(GallaTo.SavePanel.Instance.enabled);

        Harness.Send("SaveScene {}");

        Assert.True(GallaTo.SavePanel.Instance.enabled);
    }

    [Fact]
    public void StartPromptHidesItselfAndTheWallToolsPromptStaysUntilTheToolIsLeft()
    {
        Harness.Start("edit", "scene.json");
        NoErrorsWhile(() =>
        {
            // The mouse hint comes up once the progress bar is gone, for 10 seconds.
            Assert.True(EngineLoop.RunUntil(() => PromptPanel.Instance.isShow, 200));
            EngineLoop.RunFrames((int)(9.5f / EngineLoop.FrameStep));
            Assert.True(PromptPanel.Instance.isShow);
            EngineLoop.RunFrames((int)(1f / EngineLoop.FrameStep));
            Assert.False(PromptPanel.Instance.isShow);

            Harness.Send("SetCommand {\"cmd\":\"ChangeState\",\"name\":\"DrawNormalWallState\"}");
            Assert.True(PromptPanel.Instance.isShow);
            GuiPass();
            EngineLoop.RunFrames((int)(12f / EngineLoop.FrameStep));
            Assert.True(PromptPanel.Instance.isShow);

            Harness.Send("SetCommand {\"cmd\":\"ChangeState\",\"name\":\"SelectState\"}");
            Assert.False(PromptPanel.Instance.isShow);
        });
    }

    [Fact]
    public void ScreenSizeChangeLaysThePanelsAndTheEditorsViewportOutAgain()
    {
        Harness.Start("edit", "scene.json");
        // The panels slide in and the viewport shrinks to the work area in the first 2 seconds.
        EngineLoop.RunFrames((int)(3f / EngineLoop.FrameStep));
        int width = Screen.width, height = Screen.height;
        try
        {
            NoErrorsWhile(() =>
            {
                Screen.SetResolution(1280, 720, false);
                EngineLoop.RunFrame();

                Assert.Equal(1280f, GallaTo.PropPanel.Instance.PanelRect.xMax);
                Rect work = new Rect(0, 0, 1280 - BaseApp.Instance.GetCatalogPanelWidth() + 1, 720 - BaseApp.Instance.GetMainPanelHeight() + 5);
                Assert.Equal(work, Camera.main.pixelRect);
            });
        }
        finally
        {
            Screen.SetResolution(width, height, false);
        }
    }

    /// <summary>
    /// The catalog's custom family keeps the custom textures it has when a later fetch of them
    /// (the page's NotifyMessage CustomTexture) is answered with an error page.
    /// </summary>
    [Fact]
    public void CatalogKeepsItsCustomTexturesWhenTheServerAnswersAnErrorPage()
    {
        string reply = "{\"custom\":[{\"title\":\"Walls\",\"children\":[{\"id\":\"brick.png\",\"title\":\"Brick\",\"type\":\"Custom\"}]}]}";
        string host;
        System.Net.HttpListener server = LocalServer.Start(ctx =>
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(reply);
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }, out host);
        string oldHost = UserInfo.hostUrl;
        bool answered = false;
        Application.LogCallback onLog = (message, stack, type) => answered |= message.StartsWith("CustomJson is Error");
        try
        {
            Harness.Start("edit", "export_scene.json", "{\"bundle\":\"bundles/lib.json\",\"hostUrl\":\"" + host + "\",\"userId\":\"u7\"}");
            Harness.Send("NotifyMessage CustomTexture");
            Assert.True(EngineLoop.RunUntil(() => CustomIds().Count > 0, 600), "the custom textures were not fetched");

            reply = "<html>Server Error</html>";
            Application.logMessageReceived += onLog;
            Harness.Send("NotifyMessage CustomTexture");
            Assert.True(EngineLoop.RunUntil(() => answered, 600), "the error page was not fetched");

            Assert.Equal(new[] { "brick.png" }, CustomIds());
        }
        finally
        {
            Application.logMessageReceived -= onLog;
            UserInfo.hostUrl = oldHost;
            server.Close();
        }
    }

    /// <summary>The ids the catalog lists under its custom family, all its genera.</summary>
    static List<string> CustomIds()
    {
        List<string> ids = new List<string>();
        IEnumerable families = (IEnumerable)typeof(GallaTo.CatalogPanel)
            .GetField("familyList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GallaTo.CatalogPanel.Instance);
        foreach (object f in families)
        {
            if ((string)f.GetType().GetMethod("GetFamilyName").Invoke(f, null) != "custom") continue;
            IEnumerable genera = (IEnumerable)f.GetType().GetField("genusList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
            foreach (object g in genera)
                foreach (GallaTo.ClassInfo c in (List<GallaTo.ClassInfo>)g.GetType().GetMethod("GetSpeciesClassInfo").Invoke(g, null))
                    ids.Add(c.id);
        }
        return ids;
    }
}
