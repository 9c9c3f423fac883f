/*
 * Tests for the editor's placement menus: each test starts the editor on one scene file and
 * selects objects with StartAndSelect, and only then looks up the menu under MiniMenu with Menu.
 * The menu's buttons and fields are reached by their path in the prefab and driven with Harness
 * clicks and typing. The result is read back from the saved scene JSON, taken from the page's
 * GetInfo answer.
 */
using System;
using System.IO;
using Dranonor;
using GallaTo;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The editor's menus for placements (PopupMenuPanel's PlacementMenu, PlacementGroupMenu and
/// MuiltObjMenu): the menu a selection brings up, and its own buttons and fields, as the prefab
/// wires them, changing the saved scene. The scene holds placements box0 and box1 and the group
/// grp0.
/// </summary>
public class PlacementMenuTests
{
    static void StartAndSelect(params string[] ids)
    {
        Harness.Start("edit", Path.Combine(AppContext.BaseDirectory, "data", "placement_menu_scene.json"));
        Harness.Select(ids);
    }

    static T Menu<T>() where T : BaseMenu
    {
        // Passing true includes inactive children, so a menu is found even while it is hidden.
        return MiniMenu.Instance.GetComponentInChildren<T>(true);
    }

    static GameObject Part(BaseMenu menu, string path)
    {
        // Transform.Find returns null for a path that is not there, so a wrong path throws here
        // instead of returning null.
        return menu.transform.Find(path).gameObject;
    }

    static InputField Field(BaseMenu menu, string path)
    {
        // Each text field is a child named "input" under the path given.
        return Part(menu, path + "/input").GetComponent<InputField>();
    }

    static JsonData SavedPlacements()
    {
        // The placements are saved under floor plan "1" of world object "0".
        return SceneModelTests.SavedScene()["objects"]["0"]["plan"]["1"]["plcs"];
    }

    [Fact]
    public void TwoPlacementsSelectedTogetherBringUpTheMultiSelectionMenuAndTheMoveHandle()
    {
        Harness.NoErrorsWhile(() => StartAndSelect("box0", "box1"));
        MuiltObjMenu menu = Menu<MuiltObjMenu>();
        Assert.True(menu.IsShow() && menu.gameObject.activeSelf);
        Assert.True(SimpleHandle.Instance.enabled);
    }

    [Theory]
    [InlineData("box0", typeof(PlacementMenu))]
    [InlineData("grp0", typeof(PlacementGroupMenu))]
    public void APlacementOrAGroupSelectedAloneBringsUpItsMenuAndTheMoveHandle(string id, Type menuType)
    {
        Harness.NoErrorsWhile(() => StartAndSelect(id));
        // The menu type comes from the test data, so the non-generic lookup is used and its result
        // is cast.
        BaseMenu menu = (BaseMenu)MiniMenu.Instance.GetComponentInChildren(menuType, true);
        Assert.True(menu.IsShow() && menu.gameObject.activeSelf);
        Assert.True(SimpleHandle.Instance.enabled);
    }

    /// <summary>The length is saved as the scale of the model's own size (the shipped art's, clamped).</summary>
    [Fact]
    public void ThePlacementMenusFieldsChangeThePlacementsNameUserIdAndLength()
    {
        StartAndSelect("box0");
        PlacementMenu menu = Menu<PlacementMenu>();
        // The model's own size along x converts the typed length into the saved scale.
        float unitLength = ((Placement)ObjectManager.Instance.FindObject("box0")).BodySize.x;
        Harness.NoErrorsWhile(() =>
        {
            Harness.Click(Part(menu, "menu/tgl_param"));
            Harness.Type(Field(menu, "panelParam/txt_name"), "Cabinet");
            Harness.Type(Field(menu, "panelParam/txt_userID"), "cab1");
            Harness.Type(Field(menu, "panelParam/txt_length"), "3");
            Harness.Click(Part(menu, "menu/tgl_param"));
        });
        JsonData box = SavedPlacements()["box0"];
        Assert.Equal("Cabinet", box["name"].ToString());
        Assert.Equal("cab1", box["uid"].ToString());
        // "scl" is saved as "x,y,z"; parsing the first part with the invariant culture keeps the
        // decimal point whatever the machine's culture is.
        float scaleX = float.Parse(box["scl"].ToString().Split(',')[0], System.Globalization.CultureInfo.InvariantCulture);
        // For example, a unit length of 0.5 saved with a scale of 6 gives 3; the check allows
        // three decimal places.
        Assert.Equal(3f, scaleX * unitLength, 3);
    }

    [Fact]
    public void ANonNumericLengthChangesNothing()
    {
        StartAndSelect("box0");
        PlacementMenu menu = Menu<PlacementMenu>();
        Harness.NoErrorsWhile(() =>
        {
            Harness.Click(Part(menu, "menu/tgl_param"));
            Harness.Type(Field(menu, "panelParam/txt_length"), "abc");
            Harness.Click(Part(menu, "menu/tgl_param"));
        });
        // Text that is not a number writes no "scl" key at all.
        Assert.False(SavedPlacements()["box0"].ContainsKey("scl"));
    }

    [Fact]
    public void ThePlacementMenuCopiesAPlacementAndThenDeletesTheCopy()
    {
        StartAndSelect("box0");
        PlacementMenu menu = Menu<PlacementMenu>();
        Harness.NoErrorsWhile(() => Harness.Click(Part(menu, "menu/btn_copy")));
        JsonData plcs = SavedPlacements();
        // The three saved entries plus the copy make four.
        Assert.Equal(4, plcs.Count);
        Harness.NoErrorsWhile(() => Harness.Click(Part(menu, "menu/btn_delete")));
        plcs = SavedPlacements();
        // Deleting brings the count back to three while box0 is still there, so the delete removed
        // the copy.
        Assert.Equal(3, plcs.Count);
        Assert.True(plcs.ContainsKey("box0"));
    }

    [Fact]
    public void TheMultiSelectionMenuPrefixesTheUserIdsOfBothPlacements()
    {
        StartAndSelect("box0", "box1");
        MuiltObjMenu menu = Menu<MuiltObjMenu>();
        Harness.NoErrorsWhile(() =>
        {
            Harness.Click(Part(menu, "menu/tgl_param"));
            // This toggle picks the add mode, whose prefix field is filled next.
            Harness.Click(Part(menu, "panelParam/ToggleGroup/tgl_Add"));
            Harness.Type(Field(menu, "panelParam/Add/txt_Prefix"), "A-");
            Harness.Click(Part(menu, "panelParam/btn_OK"));
        });
        JsonData plcs = SavedPlacements();
        // The prefix goes in front of the existing user id: "A-" + "box0".
        Assert.Equal("A-box0", plcs["box0"]["uid"].ToString());
        Assert.Equal("A-box1", plcs["box1"]["uid"].ToString());
    }
}
