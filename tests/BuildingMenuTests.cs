using System;
using System.IO;
using Dranonor;
using GallaTo;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The editor's menus for a building and the parts of its floor plan (floor, ceiling, hung ceiling,
/// wall corner), as the shipped PopupMenuPanel prefab holds and wires them.
/// </summary>
public class BuildingMenuTests
{
    static void StartOnRooms()
    {
        Harness.Start("edit", Path.Combine(AppContext.BaseDirectory, "data", "scene_rooms.json"));
    }

    /// <summary>
    /// Each single object brings up its own menu, the one MiniMenu finds first among its children:
    /// the hung ceiling's menu (a ceiling menu) and the ceiling's each take their own object.
    /// </summary>
    [Fact]
    public void EachPartOfABuildingBringsUpItsOwnMenu()
    {
        StartOnRooms();
        var shown = new[] {
            new { id = "bd1", menu = typeof(BuildMenu) },
            new { id = "16", menu = typeof(FloorMenu) },
            new { id = "17", menu = typeof(CeilingMenu) },
            new { id = "18", menu = typeof(HungCeilingMenu) },
            new { id = "3", menu = typeof(CornerMenu) },
        };
        Harness.NoErrorsWhile(() =>
        {
            foreach (var s in shown)
            {
                Harness.Select(s.id);
                BaseMenu[] up = Array.FindAll(MiniMenu.Instance.GetComponentsInChildren<BaseMenu>(), m => m.IsShow());
                Assert.Equal(s.menu, Assert.Single(up).GetType());
                Assert.True(up[0].transform.Find("menu").gameObject.activeSelf, s.id);
            }
        });
    }

    /// <summary>
    /// The building menu's parameter toggle opens its panel, and the angle typed into its rotation
    /// field turns the building, as the saved scene shows.
    /// </summary>
    [Fact]
    public void TheBuildingMenuRotationFieldTurnsTheBuilding()
    {
        StartOnRooms();
        BuildMenu menu = MiniMenu.Instance.GetComponentInChildren<BuildMenu>(true);
        Harness.NoErrorsWhile(() =>
        {
            Harness.Select("bd1");
            Harness.Click(menu.transform.Find("menu/tgl_param").gameObject);
            Harness.Type(menu.transform.Find("panelParam/txt_rot/input").GetComponent<InputField>(), "30");
        });
        JsonData building = SceneModelTests.SavedScene()["objects"]["0"]["bds"]["bd1"];
        Assert.Equal("30.000", (string)building["angle"]);
        // Its corners turned with it: the first wall, along x before, now runs 30 degrees off it.
        JsonData corners = building["plans"]["fp1"]["corners"];
        Vector3 wall = StringConverter.ParseVector3((string)corners["4"]["pos"]) - StringConverter.ParseVector3((string)corners["3"]["pos"]);
        Assert.Equal(-30f, Mathf.Atan2(wall.z, wall.x) * Mathf.Rad2Deg, 2);
    }

    /// <summary>
    /// Opening the building menu's parameter panel shows the sink of a building above the ground
    /// as 0 and leaves the building where it is.
    /// </summary>
    [Fact]
    public void OpeningTheBuildingParametersLeavesABuildingAboveTheGroundInPlace()
    {
        StartOnRooms();
        BuildMenu menu = MiniMenu.Instance.GetComponentInChildren<BuildMenu>(true);
        Dranonor.Building bd = Dranonor.ObjectManager.Instance.FindObject<Dranonor.Building>("bd1");
        Vector3 p = bd.transform.position;
        p.y = 3;
        bd.transform.position = p;
        Harness.NoErrorsWhile(() =>
        {
            Harness.Select("bd1");
            Harness.Click(menu.transform.Find("menu/tgl_param").gameObject);
        });
        Assert.Equal("0", menu.txtS.text);
        Assert.Equal(3f, bd.transform.position.y, 3);
    }

    /// <summary>
    /// Opening the ceiling menu's parameter panel shows the tile size with two decimals and leaves
    /// the ceiling's own value as it was.
    /// </summary>
    [Fact]
    public void OpeningTheCeilingParametersKeepsTheExactTileSize()
    {
        StartOnRooms();
        CeilingMenu menu = Array.Find(MiniMenu.Instance.GetComponentsInChildren<CeilingMenu>(true), m => m.GetType() == typeof(CeilingMenu));
        Ceiling ceiling = Dranonor.ObjectManager.Instance.FindObject<Ceiling>("17");
        ceiling.BlockSize = new Vector2(1.234f, 1.234f);
        Harness.NoErrorsWhile(() =>
        {
            Harness.Select("17");
            Harness.Click(menu.toggleParam.gameObject);
        });
        Assert.Equal("1.23", menu.txtTexW.text);
        Assert.Equal(1.234f, ceiling.BlockSize.x, 4);
    }
}
