/*
 * Drives the main menu through the Player's text commands and checks the map carousel, custom-map
 * loading, deleting, editing, starting, quitting, tooltips and the store panel. Each test that
 * needs maps writes PNG files into the temporary folder and calls Commands.Start again so the menu
 * reads them. The oversized-picture helper puts a file ahead of a valid map in the folder listing,
 * so a mix-up between an entry's list position and its folder position would touch the wrong file.
 * Assertions read the text that the show command prints, along with the static Settings, Editor
 * and Engine state.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The main menu's jobs, run from the Player.</summary>
public class MenuTests : PlayerTest
{
    /// <summary>Writes oversized pictures until one is listed before the valid map, as the folder orders them.</summary>
    string OversizedBefore(string validPath)
    {
        // Each picture is 250 x 250, or 62500 pixels, which is past the 60000-pixel limit that the
        // warning tooltip names.
        string[] big = Enumerable.Repeat(new string('#', 250), 250).ToArray();
        for (int i = 0; i < 20; i++)
        {
            string path = WriteMap("big" + i + ".png", big);
            // The folder is listed again on each round and Directory.GetFiles order is taken as it
            // comes, so up to twenty names are tried until one lands ahead of the valid map.
            if (Array.IndexOf(Directory.GetFiles(mapFolder, "*.png"), path) < Array.IndexOf(Directory.GetFiles(mapFolder, "*.png"), validPath))
                return path;
        }
        throw new InvalidOperationException("the folder never listed an oversized picture first");
    }

    [Fact]
    public void ArrowsAndLettersMoveTheCarouselAndTheCentredEntryGrows()
    {
        // One step right, plus a second for the animation, centres the second built-in blank map.
        string shown = Run("key RightArrow", "wait 1", "show");
        Assert.Contains("mapTitle: Blank Map 2", shown);
        Assert.Contains("mapInfo: Land Area: 9600", shown);
        Transform list = Named("listContainer")[0].transform;
        // The centred child grows to nearly full scale, while the entry it left shrinks below
        // 0.55.
        Assert.True(list.GetChild(1).localScale.x > 0.95f && list.GetChild(0).localScale.x < 0.55f);
        // A steps back to the first map, and the left arrow at the first entry leaves it there.
        Assert.Contains("mapTitle: Blank Map 1", Run("key A", "wait 0.5", "show"));
        Assert.Contains("mapTitle: Blank Map 1", Run("key LeftArrow", "wait 0.5", "show"));
    }

    [Fact]
    public void CustomMapsComeFirstWithTheirOwnMaximumAndOversizedOnesWarn()
    {
        // Island(30, 20) keeps a 2-tile water margin, so its land is 26 x 16 = 416 tiles.
        WriteMap("island.png", Island(30, 20));
        WriteMap("mid.png", Enumerable.Repeat(new string('#', 101), 100).ToArray());
        WriteMap("large.png", Enumerable.Repeat(new string('#', 160), 95).ToArray());
        // This picture is 300 x 201 = 60300 pixels, over the limit, so it stays out of customMaps
        // (three of the four files) and raises the warning mark.
        WriteMap("big.png", Enumerable.Repeat(new string('.', 300), 201).ToArray());
        Commands.Start();
        string shown = Run("show");
        Assert.Contains("mapTitle: Custom Map", shown);
        Assert.Contains("warningTooltipMark: !", shown);
        Assert.Equal(3, Settings.customMaps.Count);
        // The dictionary is keyed by land area, so the check holds whatever order the three custom
        // maps come in.
        var maxima = new System.Collections.Generic.Dictionary<int, int>();
        for (int i = 0; i < 3; i++)
        {
            maxima[Settings.selectedMap.landArea] = Settings.selectedMap.maxNations;
            Run("key D", "wait 0.5");
        }
        // Each custom map carries its own nation maximum, which rises with land area: 416, 10100
        // and 15200 tiles give 50, 75 and 100.
        Assert.Equal(new[] { (416, 50), (10100, 75), (15200, 100) }, maxima.OrderBy(m => m.Key).Select(m => (m.Key, m.Value)));
        // Three steps past the three custom maps reach the first built-in map, which shows that
        // custom maps are listed first.
        Assert.Contains("mapTitle: Blank Map 1", Run("show"));
    }

    [Fact]
    public void DeleteRemovesTheCentredEntryAndItsOwnFile()
    {
        string valid = WriteMap("valid.png", Island(30, 20));
        string big = OversizedBefore(valid);
        string other = WriteMap("zz.png", Island(20, 20));
        Commands.Start();
        Run("wait 1");
        int entries = Named("listContainer")[0].transform.childCount;
        // This is the one-based position of the 30-wide map; the oversized map is not listed, so
        // two entries remain.
        int centred = Settings.customMaps.FindIndex(m => m.width == 30) + 1;
        for (int i = 1; i < centred; i++) Run("key RightArrow");
        Run("wait 1");
        // With two entries, 3 - centred names the other entry, and its delete button must refuse;
        // for example, centred 2 makes button 1 the 20-wide map's.
        Assert.Contains("is not interactable", Run("press deleteButton " + (3 - centred)));
        Run("press deleteButton " + centred, "wait 0.5");
        Assert.False(File.Exists(valid));
        // The oversized file, listed earlier in the folder, and the other map both survive, so the
        // delete used the entry's own path.
        Assert.True(File.Exists(big) && File.Exists(other));
        Assert.Equal(entries - 1, Named("listContainer")[0].transform.childCount);
    }

    [Fact]
    public void EditOpensTheEditorOnTheMapAndSavingWritesOverItsFile()
    {
        string valid = WriteMap("valid.png", Enumerable.Repeat(new string('#', 60), 50).ToArray());
        string big = OversizedBefore(valid);
        // These bytes are kept to show that the save below leaves the oversized file unchanged
        // byte for byte.
        byte[] bigBytes = File.ReadAllBytes(big);
        int files = Directory.GetFiles(mapFolder).Length;
        Commands.Start();
        Run("press editButton", "wait 1.5");
        Assert.Equal((60, 50), (Editor.grid.width, Editor.grid.height));
        // The value 1 marks land at (10, 10) in the loaded all-land map.
        Assert.Equal(1, Editor.grid.GetValue(10, 10));
        Run("press waterBtn", "click 10 10", "press SaveMap", "wait 1.5");
        // The file count is unchanged, so saving overwrote valid.png instead of adding a file.
        Assert.Equal(files, Directory.GetFiles(mapFolder).Length);
        Assert.Equal(bigBytes, File.ReadAllBytes(big));
        Texture2D saved = new Texture2D(1, 1);
        saved.LoadImage(File.ReadAllBytes(valid));
        // WriteMap stores water as white, so the tile painted with water reads back white.
        Assert.Equal(Color.white, saved.GetPixel(10, 10));
        Assert.Contains("mapTitle: Custom Map", Run("show"));
    }

    [Fact]
    public void StartOpensTheGameOnTheCentredMap()
    {
        string shown = Run("key RightArrow", "wait 0.5", "press StartGame", "wait 1.5", "show");
        // The game's header reports the second blank map's 9600 tiles, and scene 1 is the game.
        Assert.Contains("9600 tiles, 9600 land tiles.", shown);
        Assert.Equal(1, Engine.sceneIndex);
    }

    [Fact]
    public void QuitEndsThePlayer()
    {
        Run("press QuitGame", "wait 1.5");
        Assert.True(Commands.stopped);
    }

    [Fact]
    public void TooltipsShowWhereMapsAreKeptAndTheWarning()
    {
        WriteMap("big.png", Enumerable.Repeat(new string('.', 300), 201).ToArray());
        Commands.Start();
        Assert.Contains("contentField: You can find your custom maps in " + mapFolder, Run("hover infoTooltip", "show"));
        Assert.DoesNotContain("contentField", Run("leave infoTooltip", "show"));
        // The 60300 pixels of big.png trigger this warning text.
        Assert.Contains("contentField: A custom map over 60000 pixels", Run("hover warningTooltip", "show"));
    }

    [Fact]
    public void StorePanelShowsItsInfoOnHoverAndItsButtonOpensTheAddress()
    {
        Assert.DoesNotContain("steamInfoText", Run("show"));
        Assert.Contains("steamInfoText", Run("hover SteamAd", "show"));
        Assert.DoesNotContain("steamInfoText", Run("leave SteamAd", "show"));
        Assert.Contains("[open url] https://", Run("press steamButton"));

        // Hidden and shown again, the button still opens the address.
        HideAndShow("storePanel");
        Assert.Contains("[open url] https://", Run("press steamButton"));
    }
}
