using System;
using System.Collections.Generic;
using System.IO;
using Dranonor;
using UnityEngine;
using Xunit;

/// <summary>
/// Placemarks made from the shipped templates, the layer panel and the editor's property menus,
/// each from the prefabs the start ships.
/// </summary>
public class PlacemarkPanelTests
{
    readonly List<string> logged = new List<string>();

    void Collect(string message, string stack, LogType type)
    {
        if (type == LogType.Exception || type == LogType.Error || type == LogType.Assert)
            logged.Add(type + ": " + message + "\n" + stack);
    }

    /// <summary>
    /// Runs the job with the errors and exceptions it logs collected, then asserts that they are
    /// just the ones expected (the mistakes the job makes on purpose), in order.
    /// </summary>
    void OnlyTheseErrorsWhile(Action job, params string[] expected)
    {
        Application.logMessageReceived += Collect;
        try
        {
            job();
        }
        finally
        {
            Application.logMessageReceived -= Collect;
        }
        Assert.True(logged.Count == expected.Length, logged.Count + " error(s) logged: " + string.Join("\n", logged));
        for (int i = 0; i < expected.Length; i++)
            Assert.Contains(expected[i], logged[i]);
    }

    static Placemark FindPlacemark(string id)
    {
        Placemark pm;
        return PlacemarkManager.Instance.PlacemarkDict.TryGetValue(id, out pm) ? pm : null;
    }

    /// <summary>
    /// A label on a placement and a world label at a point are made from the shipped templates,
    /// built and placed; a second label under a taken id is refused; a pick on the first label's
    /// text finds that label; the label's text is changed by the page; destroyed, both are gone.
    /// Nothing throws while they live.
    /// </summary>
    [Fact]
    public void PlacemarksOnAPlacementAndAtAPointAreMadeChangedAndDestroyed()
    {
        Harness.Start("view");
        OnlyTheseErrorsWhile(() =>
        {
            Harness.Send("SetCommand [{\"cmd\":\"CreatePlacemark\",\"placemarkId\":\"pm1\",\"uid\":\"box0\",\"templateName\":\"template_text\"},"
                + "{\"cmd\":\"CreatePlacemark\",\"placemarkId\":\"pm2\",\"templateName\":\"_布告板_1\",\"type\":\"World\",\"presetPos\":[1,2,3]},"
                + "{\"cmd\":\"CreatePlacemark\",\"placemarkId\":\"pm1\",\"templateName\":\"template_icon\"}]");
            Placemark onPlacement = FindPlacemark("pm1"), atPoint = FindPlacemark("pm2");
            Assert.True(onPlacement.IsBuild && atPoint.IsBuild);
            Assert.Equal("box0", onPlacement.GetParent().ID);
            Assert.NotNull(onPlacement.GetText("text"));
            Assert.NotNull(atPoint.GetImage("background"));
            Assert.Equal(new Vector3(1, 2, 3), atPoint.GetMarkObject().transform.position);
            Assert.Same(onPlacement, PlacemarkManager.Instance.QueryPickPlacemark(onPlacement.GetText("text").gameObject));

            Harness.Send("SetCommand {\"cmd\":\"SetPlacemarkProperty\",\"placemarkId\":\"pm1\",\"widgetName\":\"text\",\"property\":\"Text\",\"value\":\"Pump 1\"}");
            Assert.Equal("Pump 1", onPlacement.GetText("text").text);

            GameObject label = onPlacement.GetMarkObject();
            Harness.Send("SetCommand {\"cmd\":\"DestroyPlacemark\",\"placemarkIds\":[\"pm1\",\"pm2\"]}");
            Assert.Empty(PlacemarkManager.Instance.PlacemarkDict);
            Assert.True(label == null);
        }, "The placemark [pm1] already exists!");
    }

    /// <summary>
    /// The page turns a layer panel's items on and off: each item runs its check or uncheck
    /// commands (a label made and destroyed, a placement moved); an unknown item is passed over.
    /// </summary>
    [Fact]
    public void ALayerPanelsItemsRunTheirCommands()
    {
        Harness.Start("view");
        OnlyTheseErrorsWhile(() =>
        {
            Harness.Send("SetCommand {\"cmd\":\"CreateLayerPanel\",\"name\":\"layers\",\"layerConfig\":{\"groups\":[{\"name\":\"Labels\",\"items\":["
                + "{\"name\":\"label\",\"checkCmds\":[{\"cmd\":\"CreatePlacemark\",\"placemarkId\":\"pa\",\"templateName\":\"默认模版\",\"presetPos\":[0.2,0.2]}],"
                + "\"unCheckCmds\":[{\"cmd\":\"DestroyPlacemark\",\"placemarkId\":\"pa\"}]},"
                + "{\"name\":\"move\",\"checkCmds\":[{\"cmd\":\"SetPosition\",\"uid\":\"box0\",\"pos\":[5,0,6]}]}]}]}}");

            Harness.Send("SetCommand {\"cmd\":\"ChangeLayerPanelItems\",\"name\":\"layers\",\"items\":[\"label\",\"move\",\"none\"],\"state\":true}");
            Assert.True(FindPlacemark("pa").IsBuild);
            Assert.Equal(new Vector3(5, 0, 6), UserObjectManager.Instance.FindObject("box0").transform.position);

            Harness.Send("SetCommand {\"cmd\":\"ChangeLayerPanelItems\",\"name\":\"layers\",\"items\":[\"label\"],\"state\":false}");
            Assert.Null(FindPlacemark("pa"));
        });
    }

    /// <summary>
    /// The editor has the wall and floor-plan menus: selecting a wall shows the wall menu,
    /// selecting the floor plan then shows the floor plan's menu in its place.
    /// </summary>
    [Fact]
    public void TheEditorShowsTheWallMenuForASelectedWallAndTheFloorPlanMenuForItsPlan()
    {
        Harness.Start("edit", Path.Combine(AppContext.BaseDirectory, "data", "scene_rooms.json"));
        GallaTo.WallMenu wallMenu = GallaTo.MiniMenu.Instance.GetComponentInChildren<GallaTo.WallMenu>(true);
        GallaTo.FloorPlanMenu planMenu = GallaTo.MiniMenu.Instance.GetComponentInChildren<GallaTo.FloorPlanMenu>(true);
        OnlyTheseErrorsWhile(() =>
        {
            Harness.Send("SetCommand {\"cmd\":\"SelectList\",\"oldObjList\":[],\"newObjList\":[\"2\"]}");
            Assert.True(wallMenu.IsShow() && wallMenu.gameObject.activeSelf);
            Assert.False(planMenu.gameObject.activeSelf);

            Harness.Send("SetCommand {\"cmd\":\"SelectList\",\"oldObjList\":[\"2\"],\"newObjList\":[\"fp1\"]}");
            Assert.True(planMenu.IsShow() && planMenu.gameObject.activeSelf);
            Assert.False(wallMenu.IsShow() || wallMenu.gameObject.activeSelf);
        });
    }

    /// <summary>
    /// The editor's billboard panel shows a placement's 3D billboard (a world label under the
    /// placement's id, at the billboard's scale) and hides it again by that id.
    /// </summary>
    [Fact]
    public void APlacementsBillboardIsShownAndHiddenUnderItsId()
    {
        Harness.Start("edit", "scene.json");
        Placement box = (Placement)UserObjectManager.Instance.FindObject("box0");
        box.BillboardIdx = 2;
        box.Billboard3D = true;
        OnlyTheseErrorsWhile(() =>
        {
            BillboardConfiger.Instance.ShowBillboard(true, box);
            EngineLoop.RunFrames(Harness.FramesPerLine);
            Placemark billboard = FindPlacemark(box.ID);
            Assert.True(billboard.IsBuild);
            Assert.Same(box, billboard.GetParent());
            Assert.Equal(new Vector3(0.05f, 0.05f, 0.05f), billboard.GetMarkObject().transform.localScale);

            BillboardConfiger.Instance.ShowBillboard(false, box);
            EngineLoop.RunFrames(Harness.FramesPerLine);
            Assert.Null(FindPlacemark(box.ID));
        });
    }

    /// <summary>
    /// A screen label at a point behind the camera is hidden; moved by the page to a point in
    /// front of the camera, it is shown there, sorted by its distance to that point.
    /// </summary>
    [Fact]
    public void AScreenLabelMovedInFrontOfTheCameraIsShown()
    {
        Harness.Start("view");
        Transform cam = Global.mainCamera.transform;
        Vector3 behind = cam.position - cam.forward * 10f, front = cam.position + cam.forward * 20.5f;
        OnlyTheseErrorsWhile(() =>
        {
            Harness.Send("SetCommand {\"cmd\":\"CreatePlacemark\",\"placemarkId\":\"pm1\",\"templateName\":\"template_text\",\"presetPos\":[" + behind.x + "," + behind.y + "," + behind.z + "]}");
            Placemark label = FindPlacemark("pm1");
            Assert.False(label.GetMarkObject().activeSelf);

            Harness.Send("SetCommand {\"cmd\":\"SetPlacemarkProperty\",\"placemarkId\":\"pm1\",\"property\":\"PresetPos\",\"value\":[" + front.x + "," + front.y + "," + front.z + "]}");

            Assert.Equal(front, label.ExternalPresetPos);
            Assert.True(label.GetMarkObject().activeSelf);
            Assert.Equal(-20, label.GetSort());
        });
    }
}
