using System;
using GallaTo;
using LitJson;
using UnityEngine;
using Xunit;

/// <summary>
/// The editor's door, multi-door and multi-wall menus of the shipped PopupMenuPanel prefab, on a floor plan
/// with four walls and a door on each of walls 2 and 8 (tests/data/doorwall_scene.json; the door's bundle is
/// 1 x 2 x 0.2).
/// </summary>
public class DoorWallMenuTests
{
    static string SavedDoor(string wall, string door)
    {
        JsonData dws = SceneModelTests.SavedScene()["objects"]["0"]["bds"]["bd1"]["plans"]["fp1"]["walls"][wall]["dws"];
        return dws[door].ToJson();
    }

    /// <summary>The door menu of the selected door, its parameter panel opened by its own toggle.</summary>
    static DoorMenu OpenDoorParam()
    {
        Harness.Start("edit", "doorwall_scene.json");
        Harness.Select("d1");
        DoorMenu menu = MiniMenu.Instance.GetComponentInChildren<DoorMenu>(true);
        Assert.True(menu.IsShow() && menu.gameObject.activeInHierarchy, "the door menu is not shown");
        Harness.Click(menu.toggleParam.gameObject);
        return menu;
    }

    /// <summary>
    /// Two walls, or two doors, selected together bring up their multi-object menu, whose parameter toggle
    /// opens its panel, with no error.
    /// </summary>
    [Theory]
    [InlineData("2", "5", typeof(MuiltWallMenu))]
    [InlineData("d1", "d2", typeof(DoorMuiltMenu))]
    public void TwoSelectedTogetherBringUpTheirMultiMenu(string first, string second, Type menuType)
    {
        Harness.Start("edit", "doorwall_scene.json");
        Harness.NoErrorsWhile(() =>
        {
            Harness.Select(first, second);
            BaseMenu menu = (BaseMenu)MiniMenu.Instance.GetComponentInChildren(menuType, true);
            Assert.True(menu.IsShow() && menu.gameObject.activeInHierarchy, menuType.Name + " is not shown");
            Harness.Click(menu.transform.Find("menu/tgl_param").gameObject);
            Assert.True(menu.transform.Find("panelParam").gameObject.activeInHierarchy);
        });
    }

    /// <summary>The multi-wall menu's parameter panel opens again, with no error, after it was opened and closed.</summary>
    [Fact]
    public void MultiWallParamPanelOpensASecondTime()
    {
        Harness.Start("edit", "doorwall_scene.json");
        Harness.NoErrorsWhile(() =>
        {
            Harness.Select("2", "5");
            MuiltWallMenu menu = MiniMenu.Instance.GetComponentInChildren<MuiltWallMenu>(true);
            GameObject toggle = menu.transform.Find("menu/tgl_param").gameObject;
            Harness.Click(toggle);
            Harness.Click(toggle);
            Harness.Click(toggle);
            Assert.True(menu.transform.Find("panelParam").gameObject.activeInHierarchy);
        });
    }

    /// <summary>A single door brings up the door menu; a width typed in its panel is the door's saved scale.</summary>
    [Fact]
    public void DoorWidthTypedInTheDoorMenuIsSaved()
    {
        Harness.NoErrorsWhile(() =>
        {
            DoorMenu menu = OpenDoorParam();
            Assert.Equal("1.00", menu.txtWidth.text);
            Harness.Type(menu.txtWidth, "1.5");
        });
        Assert.Contains("\"scl\":\"1.5,1,1\"", SavedDoor("2", "d1"));
    }

    /// <summary>A size field is a number field: a word or nothing typed in it leaves the door as it was.</summary>
    [Fact]
    public void NonNumericOrEmptyWidthChangesNothing()
    {
        Harness.NoErrorsWhile(() =>
        {
            DoorMenu menu = OpenDoorParam();
            string before = SavedDoor("2", "d1");
            Harness.Type(menu.txtWidth, "NaN");
            Harness.Type(menu.txtHeight, "");
            Assert.Equal(before, SavedDoor("2", "d1"));
        });
    }

    /// <summary>
    /// A height above the floor typed in the multi-door menu that lifts one of the doors past the top of its own
    /// wall (d2's wall is 2.8 high, d1's is 3) changes no door.
    /// </summary>
    [Fact]
    public void MultiDoorAboveHeightTooTallForOneDoorsWallChangesNoDoor()
    {
        Harness.Start("edit", "doorwall_scene.json");
        Harness.Select("d1", "d2");
        DoorMuiltMenu menu = MiniMenu.Instance.GetComponentInChildren<DoorMuiltMenu>(true);
        Harness.Click(menu.toggleParam.gameObject);
        string before = SavedDoor("8", "d2");
        Harness.Type(menu.txtAbove, "0.9");
        Assert.Equal(before, SavedDoor("8", "d2"));
    }

    /// <summary>
    /// A corner moved so that a door no longer fits on its wall, recorded as the multi-corner move records it (the
    /// move's command, then the removal of a door whose middle left the wall), then undone, redone and undone again,
    /// gives the wall its one door back.
    /// </summary>
    [Theory]
    [InlineData(-2.2f)] // the door's middle leaves the wall
    [InlineData(-1.7f)] // only the door's end leaves the wall
    public void MovedCornerThatDropsADoorUndoneAfterRedoGivesTheDoorBackOnce(float dx)
    {
        Harness.Start("edit", "doorwall_scene.json");
        WallCorner corner = Dranonor.ObjectManager.Instance.FindObject<WallCorner>("4");
        Dranonor.Wall wall = Dranonor.ObjectManager.Instance.FindObject<Dranonor.Wall>("2");
        UnityEngine.Vector3 offset = new UnityEngine.Vector3(dx, 0, 0);
        Dranonor.CommandManager.Instance.Begin("Move WallCorner");
        corner.Position = corner.Position + offset;
        corner.ReBuildAllWalls();
        Dranonor.CommandManager.Instance.Push(new CmdMoveMultiWallCorner(new System.Collections.Generic.List<Dranonor.WallCorner> { corner }, offset));
        if (!wall.IsPointOnWall(wall.doorOrWinList[0].Position))
            Dranonor.CommandManager.Instance.Execute(new CmdDestroyDoorOrWin(wall.doorOrWinList[0]));
        Dranonor.CommandManager.Instance.Commit();

        Dranonor.CommandManager.Instance.Undo();
        Dranonor.CommandManager.Instance.Redo();
        Dranonor.CommandManager.Instance.Undo();
        Assert.Single(Dranonor.ObjectManager.Instance.FindObject<Dranonor.Wall>("2").doorOrWinList);
    }
}
