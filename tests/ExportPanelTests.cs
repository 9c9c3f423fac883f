using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.Json;
using Dranonor;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The editor's panels that end in a server or a file: the catalog's custom textures fetched when
/// the page tells of them, the export panel's bake file, and the DCV export panel's upload. The
/// servers are opened on this machine and the settings point the editor at them.
/// </summary>
public class ExportPanelTests
{
    const string Scene = "export_scene.json";

    /// <summary>
    /// A server on this machine on a free port: each path answers its text, anything else is not
    /// found; the bodies of the requests are kept by path.
    /// </summary>
    static HttpListener Serve(Dictionary<string, string> answers, Dictionary<string, string> received, out string host)
    {
        return LocalServer.Start(ctx =>
        {
            string path = ctx.Request.Url.AbsolutePath;
            string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
            lock (received) received[path] = body;
            string answer;
            ctx.Response.StatusCode = answers.TryGetValue(path, out answer) ? 200 : 404;
            byte[] bytes = Encoding.UTF8.GetBytes(answer ?? string.Empty);
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }, out host);
    }

    /// <summary>The ids the catalog lists under a family, all its genera.</summary>
    static List<string> CatalogIds(string family)
    {
        List<string> ids = new List<string>();
        IEnumerable families = (IEnumerable)typeof(GallaTo.CatalogPanel)
            .GetField("familyList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GallaTo.CatalogPanel.Instance);
        foreach (object f in families)
        {
            if ((string)f.GetType().GetMethod("GetFamilyName").Invoke(f, null) != family) continue;
            IEnumerable genera = (IEnumerable)f.GetType().GetField("genusList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
            foreach (object g in genera)
                ids.AddRange(((List<GallaTo.ClassInfo>)g.GetType().GetMethod("GetSpeciesClassInfo").Invoke(g, null)).Select(c => c.id));
        }
        return ids;
    }

    /// <summary>
    /// The page's NotifyMessage CustomTexture makes the editor fetch the user's custom textures
    /// from the host the settings name: the two listed ones enter the bundle library as custom
    /// bundles and the catalog's custom family, the one marked not to show is only registered.
    /// </summary>
    [Fact]
    public void NotifyCustomTextureFetchesTheCustomTexturesIntoTheCatalog()
    {
        Dictionary<string, string> received = new Dictionary<string, string>();
        string list = "{\"custom\":[{\"title\":\"Walls\",\"children\":["
            + "{\"id\":\"brick.png\",\"title\":\"Brick\",\"type\":\"Custom\"},"
            + "{\"id\":\"stone.jpg\",\"title\":\"Stone\",\"type\":\"Custom\"},"
            + "{\"id\":\"old.jpg\",\"title\":\"Old\",\"type\":\"Custom\",\"show\":false}]}]}";
        string host;
        HttpListener server = Serve(new Dictionary<string, string> { { "/zone/getMylibJSON2/u7", list } }, received, out host);
        string oldHost = UserInfo.hostUrl;
        try
        {
            Harness.Start("edit", Scene, "{\"bundle\":\"bundles/lib.json\",\"hostUrl\":\"" + host + "\",\"userId\":\"u7\"}");

            Harness.Send("NotifyMessage CustomTexture");
            EngineLoop.RunUntil(() => CatalogIds("custom").Count > 0, 600);

            Assert.Equal(new[] { "brick.png", "stone.jpg" }, CatalogIds("custom"));
            Assert.Equal(BundleType.Custom, BundleLibrary.Instance.FindBundleObj("stone.jpg").type);
            Assert.Equal("Old", BundleLibrary.Instance.FindBundleObj("old.jpg").title);
        }
        finally
        {
            UserInfo.hostUrl = oldHost;
            server.Close();
        }
    }

    /// <summary>
    /// The export panel's Export hands its file name to ExportToMaxData, which writes the bake
    /// export to that file in the DCV exports' folder: the floor's walls and both placements.
    /// </summary>
    [Fact]
    public void ExportPanelWritesTheBakeExportToTheNamedFile()
    {
        Harness.Start("edit", Scene);
        Harness.Send("SetCommand [{\"cmd\":\"CreatePlacement\",\"id\":\"box2\",\"uid\":\"box2\",\"bundleId\":\"P1\",\"pos\":[3,0,2]}]");
        string root = Path.Combine(Path.GetTempPath(), "exportpanel-tests-" + Guid.NewGuid().ToString("N"));
        Application.dataPath = Path.Combine(root, "data");
        try
        {
            BaseApp.Instance.ExportToMaxData("bake1.json");

            JsonElement export = JsonDocument.Parse(File.ReadAllText(Path.Combine(root, "Export", "bake1.json"))).RootElement;
            Assert.Contains(export.EnumerateObject(), e => e.Value.ValueKind == JsonValueKind.Object
                && e.Value.TryGetProperty("CID", out JsonElement cid) && cid.GetString() == "mesh墙"
                && e.Value.GetProperty("prt").GetString() == "fp1");
            Assert.Equal("fp1", export.GetProperty("box1").GetProperty("prt").GetString());
            Assert.True(export.TryGetProperty("box2", out _), "the second placement was not exported");
        }
        finally
        {
            Directory.Delete(root, true);
        }
    }

    /// <summary>
    /// With the page's _ExportShow_ on and the layout type chosen, the main panel's entry opens the
    /// DCV export panel with the layout toggle on; its export button uploads the layout export to
    /// the host the settings name, the page gets the download call with the server's answer, and
    /// the panel closes.
    /// </summary>
    [Fact]
    public void DcvExportPanelUploadsTheChosenExportAndThePageDownloadsIt()
    {
        Dictionary<string, string> received = new Dictionary<string, string>();
        string save = "/rest/web/application/string/save";
        string host;
        HttpListener server = Serve(new Dictionary<string, string> { { save, "{\"state\":\"true\",\"content\":\"files/udcb7.json\"}" } }, received, out host);
        string oldHost = UserInfo.hostUrl;
        try
        {
            Harness.Start("edit", Scene, "{\"bundle\":\"bundles/lib.json\",\"hostUrl\":\"" + host + "\"}");
            Harness.Send("SetCommand {\"cmd\":\"_ExportShow_\",\"shown\":true,\"type\":2}");
            Assert.True(UserInfo.exportToDCV);

            // What the main panel's "导出uDCV" entry does.
            BaseApp.Instance.ExportPanelShow(true);
            BaseApp.Instance.ExportPanelType(UserInfo.exportToType);
            GallaTo.ExportDcvPanel panel = GallaTo.ExportDcvPanel.Instance;
            Assert.True(panel.type3.isOn && !panel.type1.isOn);
            Button export = panel.GetComponentsInChildren<Button>().Single();
            TextWriter old = Application.ExternalOutput;
            StringWriter captured = new StringWriter();
            Application.ExternalOutput = captured;
            try
            {
                export.OnPointerClick(new PointerEventData(EventSystem.current));
                Assert.True(EngineLoop.RunUntil(() => !panel.gameObject.activeSelf, 600), "the panel did not close");
            }
            finally
            {
                Application.ExternalOutput = old;
            }

            Assert.Contains("uModel.externalInterface(\"download\", \"files/udcb7.json\")", captured.ToString());
            string param = WebUtility.UrlDecode(received[save].Substring("param=".Length));
            JsonElement upload = JsonDocument.Parse(param).RootElement;
            Assert.Equal("udcb.json", upload.GetProperty("name").GetString());
            JsonElement layout = JsonDocument.Parse(upload.GetProperty("content").GetString()).RootElement;
            Assert.Equal("Box", layout.GetProperty("box1").GetProperty("_PRODUCT_").GetString());
            Assert.False(layout.TryGetProperty("Sample", out _), "the whole scene was uploaded, not its layout");
        }
        finally
        {
            UserInfo.hostUrl = oldHost;
            UserInfo.exportToDCV = false;
            UserInfo.exportToType = 0;
            server.Close();
        }
    }
}
