/*
 * Drives the map editor through the Player's text commands and checks three things: the grid in
 * Editor.grid, the widgets that "show" lists and the PNG files written to mapFolder. NewMap opens
 * the editor and starts a blank map of a given size. Count tallies the grid cells that hold one
 * value; as the brush tests show, 0 is water, 1 land and 2 a crossing.
 */
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>The map editor's jobs, run from the Player.</summary>
public class EditorTests : PlayerTest
{
    /// <summary>Opens the editor and starts an empty map of the given size.</summary>
    void NewMap(int width, int height)
    {
        Run("press CreateMap", "wait 1.5", $"set widthSlider {width}", $"set heightSlider {height}", "press startMapButton", "wait 0.5");
    }

    /// <summary>
    /// Scans every cell of the current grid, so a fresh 200 by 250 map gives 50000 cells of 0.
    /// </summary>
    static int Count(int value)
    {
        int n = 0;
        for (int x = 0; x < Editor.grid.width; x++)
            for (int y = 0; y < Editor.grid.height; y++)
                if (Editor.grid.GetValue(x, y) == value) n++;
        return n;
    }

    [Fact]
    public void SizeSlidersCapEachOtherAndStartMakesAnEmptyMapOfThatSize()
    {
        Run("press CreateMap", "wait 1.5", "set widthSlider 100", "set heightSlider 250");
        // Width 400 is clamped to the cap of 200 that is in force once the height is 250, while
        // the height slider keeps its own range up to 250.
        string shown = Run("set widthSlider 400", "show");
        Assert.Contains("[slider] widthSlider = 200 (50..200)", shown);
        Assert.Contains("[slider] heightSlider = 250 (50..250)", shown);
        Assert.Contains("widthText: 200", shown);
        Vector2 preview = Named("previewMap")[0].GetComponent<RectTransform>().sizeDelta;
        // The preview keeps the map's shape: 200 by 250 is the same 0.8 ratio as 120 by 150.
        Assert.Equal((120f, 150f), (Mathf.Round(preview.x), Mathf.Round(preview.y)));
        Run("press startMapButton", "wait 0.5");
        Assert.Equal((200, 250), (Editor.grid.width, Editor.grid.height));
        Assert.Equal(200 * 250, Count(0));
        Assert.Contains("[button] SaveMap", Run("show"));
    }

    [Fact]
    public void BrushPaintsStrokesAndCrossingsOnlyOverWater()
    {
        NewMap(50, 50);
        Run("drag 10 10 20 10");
        // The stroke runs from x 10 to 20, and the default brush paints x 9..21 and y 9..11, 13
        // columns by 3 rows; the check on (9, 11) shows that the corners are filled too.
        Assert.Equal(13 * 3, Count(1));
        Assert.Equal(1, Editor.grid.GetValue(9, 11));
        // At brush size 1 the drag covers x 15, y 10..20, 11 cells. y 10 and 11 are already land
        // from the first stroke and stay 1, which leaves 9 crossings over water.
        Run("press crossingBtn", "set brushSlider 1", "drag 15 10 15 20");
        Assert.Equal(1, Editor.grid.GetValue(15, 10));
        Assert.Equal(2, Editor.grid.GetValue(15, 20));
        Assert.Equal(9, Count(2));
        Run("press waterBtn", "click 15 20");
        Assert.Equal(0, Editor.grid.GetValue(15, 20));
    }

    [Fact]
    public void BucketFillsTheConnectedRegionAndRevertUndoesItOnce()
    {
        NewMap(50, 50);
        Run("set brushSlider 1", "drag 25 0 25 49", "press bucketButton", "click 10 10");
        // The 50-cell line at x 25 walls off the left side, so the bucket fills x 0..24 on all 50
        // rows, 1250 cells, which with the line makes 26 * 50. The right side, such as (30, 10),
        // stays water.
        Assert.Equal(26 * 50, Count(1));
        Assert.Equal(0, Editor.grid.GetValue(30, 10));
        Run("press revertButton");
        // Revert restores the grid as it was before the fill, leaving only the line, and a second
        // press is refused.
        Assert.Equal(50, Count(1));
        Assert.Contains("revertButton is not interactable", Run("press revertButton"));
        // Choosing the crossing tool switches the bucket toggle off and makes it not interactable.
        Assert.Contains("[toggle] bucketButton off (not interactable)", Run("press crossingBtn", "show"));
    }

    [Fact]
    public void CameraPansWithinTheMapAndZoomsWithinLimits()
    {
        NewMap(50, 50);
        Run("hold D 3", "hold W 3", "wait 3");
        Vector3 cam = Camera.main.transform.position;
        // Precision 1 compares the positions rounded to one decimal place.
        Assert.Equal(10f, cam.x, 1);
        Assert.Equal(10f, cam.y, 1);
        AssertZoomStaysWithinLimits();
    }

    [Fact]
    public void SaveRefusesSmallMapsAndWritesColoursToANewFile()
    {
        NewMap(60, 50);
        string shown = Run("drag 5 5 10 5", "press SaveMap", "show");
        // The 60 by 50 map needs 2500 land tiles, but the stroke from x 5 to 10 paints 8 columns
        // by 3 rows, only 24 tiles. Saving is refused and no file is written.
        Assert.Contains("saveWarning: Cannot save!\nMinimum of 2500 land tiles needed.You only have 24.", shown);
        Assert.Empty(Directory.GetFiles(mapFolder));
        // The bucket floods the remaining water with land, and the water brush cuts a strip at x
        // 19..21, y 19..31. The crossing click then puts one crossing inside that strip.
        Run("press bucketButton", "click 30 30", "press waterBtn", "press brushButton", "drag 20 20 20 30", "press crossingBtn", "click 20 25");
        Run("press SaveMap", "wait 1.5");
        string file = Assert.Single(Directory.GetFiles(mapFolder));
        Assert.Matches(@"map_\d{4}_\d{6}\.png$", file);
        Texture2D saved = new Texture2D(1, 1);
        saved.LoadImage(File.ReadAllBytes(file));
        // In the saved picture land is black, water is white and a crossing is mid-grey, within
        // one decimal place.
        Assert.Equal(Color.black, saved.GetPixel(40, 40));
        Assert.Equal(Color.white, saved.GetPixel(20, 22));
        Assert.Equal(0.5f, saved.GetPixel(20, 25).grayscale, 1);
        Assert.Contains("mapTitle: Custom Map", Run("show"));
    }

    [Fact]
    public void QuitGoesBackToTheMenuWritingNothing()
    {
        NewMap(50, 50);
        Run("drag 5 5 40 5", "press Quit", "wait 1.5");
        // Scene 0 is the menu, and the painted stroke is never written to a file.
        Assert.Equal(0, Engine.sceneIndex);
        Assert.Empty(Directory.GetFiles(mapFolder));
    }
}
