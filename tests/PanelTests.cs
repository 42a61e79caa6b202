/*
 * Plays short seeded games on custom islands through the Player and checks the game scene's nation
 * view, renaming, camera focus, statistics graphs, bottom toggles, speed, pause and menu keys,
 * camera limits, event popups, biggest-nation marker and FPS counter. Most tests go through
 * Played, which writes the map, seeds Random, restarts the Player and places twelve nations before
 * letting time run, so the nations read afterwards from Wars.activeNations are the same on every
 * run. Many tests press Space first, so the state they read stays fixed while controls are
 * pressed. Small helpers turn a nation into a click on its capital, its capital's world position
 * or its expected crown sprite.
 */
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The game scene's panels, controls and popups, run from the Player.</summary>
public class PanelTests : PlayerTest
{
    /// <summary>Twelve nations on a 60 x 40 island, played for the given seconds with a fixed seed.</summary>
    void Played(int seconds, params string[] rows)
    {
        // With no rows given, the map is a 60 x 40 island with a 2-tile margin.
        WriteMap("island.png", rows.Length > 0 ? rows : Island(60, 40));
        // The seed is set after the base constructor's own seed, so nations are placed and grow
        // the same way on each run.
        Random.InitState(5);
        // The Player is restarted so the menu picks up the map written above.
        Commands.Start();
        // Twelve nations are created in all, two of them placed on the tiles (8, 8) and (50, 30).
        StartGame(12, (8, 8), (50, 30));
        Run($"wait {seconds}");
    }

    static string Click(Nation n) => $"click {n.capital.x} {n.capital.y}";

    /// <summary>
    /// The camera's z is dropped so its position can be compared with tile positions on the map
    /// plane.
    /// </summary>
    static Vector3 Camera2D => new Vector3(Camera.main.transform.position.x, Camera.main.transform.position.y);

    /// <summary>
    /// Passing false gives the cell's corner; the grid test shows (1, 2) on a 2-unit grid from (1,
    /// 1) as (3, 5), while true gives the centre (4, 6).
    /// </summary>
    static Vector3 Capital(Nation n) => Map.grid.GetWorldPosition(n.capital, false);

    /// <summary>
    /// Empire is checked before kingdom, so a nation past both thresholds (each scaled by 50) gets
    /// the empire crown.
    /// </summary>
    static string Crown(Nation n) => n.maxArea >= Settings.empireThreshold * 50 ? "empireCrown" : n.maxArea >= Settings.kingdomThreshold * 50 ? "kingdomCrown" : "nationCrown";

    static int Active(string name) => Named(name).Count;

    [Fact]
    public void NationViewShowsTheClickedNationItsLinksListAndMarkers()
    {
        Played(120);
        Run("key Space");
        // The test picks a nation that annexed one of its own revolts, so the two list filters
        // below give different counts.
        Nation n = Wars.activeNations.First(x => x.destroyedKingdoms.Any(d => x.revoltedNations.Contains(d)));
        string shown = Run(Click(n), "show");
        Assert.Contains("nationName: " + n.name, shown);
        Assert.Contains($"age: {Mathf.Round(n.startYear)} - present ({Mathf.FloorToInt(n.getAge())})", shown);
        Assert.Contains($"area: {n.area}\nmaxArea: ({n.maxArea})\nwars: {n.totalWars}\nrevolts: {n.revoltedNations.Count}\nrevoltChance: {Mathf.Round(n.revoltPercent)}%", shown);
        Assert.Contains("revoltedFrom: -", shown);
        Assert.Contains("kingdomListHeader: Annexed nations: " + n.destroyedKingdoms.Count, shown);
        Assert.Equal(Crown(n), Named("crown")[0].GetComponent<Image>().sprite.name);
        // While revolts are shown there is one row per annexed nation, and revolt markers appear
        // only for revolts still alive.
        Assert.Equal(n.destroyedKingdoms.Count, Active("row"));
        Assert.Equal(n.revoltedNations.Count(r => !r.destroyed), Active("revoltFocus"));
        Assert.Equal(n.alliance != null ? 1 : 0, Active("allyFocus"));
        // Pressing the button hides annexed revolts, leaving rows only for nations annexed some
        // other way.
        Run("press kingdomListButton");
        Assert.Equal(n.destroyedKingdoms.Count(d => !n.revoltedNations.Contains(d)), Active("row"));
        Assert.Contains("kingdomListButtonLabel: Show Annexed Revolts", Run("show"));

        Nation annexed = n.destroyedKingdoms.First(d => !n.revoltedNations.Contains(d));
        // Rows are numbered from 1, so the nation's index in the filtered list plus one presses
        // its row.
        shown = Run("press row " + (n.destroyedKingdoms.Where(d => !n.revoltedNations.Contains(d)).ToList().IndexOf(annexed) + 1), "show");
        Assert.Contains("nationName: " + annexed.name, shown);
        // A destroyed nation shows its end year in place of "present".
        Assert.Contains($"age: {Mathf.Round(annexed.startYear)} - {Mathf.FloorToInt(annexed.endYear)} ({Mathf.FloorToInt(annexed.getAge())})", shown);
        Assert.Contains("destroyedBy: " + n.name, shown);
        Assert.True(Named("skull")[0].GetComponent<Image>().enabled);
        Assert.Equal(Crown(n), Named("destroyedByCrown")[0].GetComponent<Image>().sprite.name);
        // Tile (0, 0) is water inside the island's margin, and clicking it closes the view.
        Assert.DoesNotContain("nationName", Run("click 0 0", "show"));
    }

    [Fact]
    public void RenameTakesTheTrimmedCapitalisedNameAndRefusesABlankOne()
    {
        Played(5);
        Nation n = Wars.activeNations[0];
        string old = n.name;
        Assert.Contains($"[input] renameField = \"{old}\"", Run(Click(n), "press renameButton", "show"));
        // A name of only spaces is refused: the name stays and the field stays open.
        Run("set renameField    ", "press okButton");
        Assert.Equal(old, n.name);
        Assert.Contains("[input] renameField", Run("show"));
        Vector3 camera = Camera2D;
        // Typed while the field is open, P, Space and F must not open the menu, pause the game or
        // move the camera.
        Run("key P", "key Space", "key F", "wait 1");
        Assert.False(Named("menu").Any() || Settings.gamePaused);
        Assert.Equal(camera, Camera2D);
        Run("set renameField   new land  ", "press okButton");
        // Surrounding spaces are trimmed and the first letter is capitalised; the rest is kept as
        // typed.
        Assert.Equal("New land", n.name);
        Assert.DoesNotContain("[input] renameField", Run("show"));
        // Cancel drops the typed name.
        Run("press renameButton", "set renameField other", "press cancelButton");
        Assert.Equal("New land", n.name);
    }

    [Fact]
    public void FocusMovesTheCameraToTheNationsCapital()
    {
        Played(120);
        Run("key Space");
        // The nation needs a living revolt for the origin and name buttons, and an annexed nation
        // for row 1.
        Nation n = Wars.activeNations.First(x => x.revoltedNations.Any(r => !r.destroyed) && x.destroyedKingdoms.Count > 0);
        Nation revolt = n.revoltedNations.First(r => !r.destroyed);
        void AssertFocused(Nation target)
        {
            // Three seconds let the camera's glide finish before its distance to the capital is
            // measured.
            Run("wait 3");
            Assert.True(Vector3.Distance(Capital(target), Camera2D) < 0.1f, "camera is not on " + target.name);
        }
        // Holding A pans away first, so F has to move the camera back.
        Run(Click(n), "hold A 2", "key F");
        AssertFocused(n);
        // From the revolt's view, the origin button leads back to the nation it broke from.
        Run(Click(revolt), "press ClickOrigin");
        AssertFocused(n);
        Run(Click(revolt), "press ClickName");
        AssertFocused(revolt);
        Run(Click(n), "press row 1");
        AssertFocused(n.destroyedKingdoms[0]);
        // Bar 1 of the size graph is the largest nation.
        Run("press size", "press bar 1");
        AssertFocused(Wars.activeNations.OrderByDescending(x => x.area).First());
        TextPopup popup = Object.FindObjectsOfType<TextPopup>().Last();
        string name = popup.transform.GetChild(1).GetComponentInChildren<TextMeshProUGUI>().text;
        // The popup count is passed as the index, aiming at the last popup, whose name was read
        // above.
        Run("press ClickNation1 " + Object.FindObjectsOfType<TextPopup>().Length);
        // The search includes annexed nations, since the named nation may no longer be active.
        AssertFocused(Wars.activeNations.Concat(Wars.activeNations.SelectMany(x => x.destroyedKingdoms)).First(x => x.name == name));
    }

    [Fact]
    public void StatsShowTheTenBarsOfTheChosenGraphScaledToTheFirst()
    {
        Played(60);
        Run("key Space");
        string shown = Run("press size", "show");
        Assert.Contains("graphTitle: Size", shown);
        Nation[] biggest = Wars.activeNations.OrderByDescending(x => x.area).ToArray();
        Image[] bars = Named("bar").Select(b => b.GetComponent<Image>()).ToArray();
        Assert.Equal(10, bars.Length);
        Assert.Contains($"barLabel: {biggest[0].name} ({biggest[0].area})\n[button] bar\nbarLabel: {biggest[1].name} ({biggest[1].area})", shown);
        Assert.Equal(1f, bars[0].fillAmount);
        // Each bar's fill is its value over the first bar's value; for example, areas of 400 and
        // 300 fill bar 1 to 0.75.
        Assert.Equal((float)biggest[1].area / biggest[0].area, bars[1].fillAmount, 3);
        // With this seed, the tenth bar is expected to be empty.
        Assert.Equal(0f, bars[9].fillAmount);
        // SelectMin reverses the order, so the smallest nation heads the list.
        Assert.Contains($"barLabel: {biggest.Last().name} ({biggest.Last().area})\n[button] bar", Run("press SelectMin", "show"));
        Run("press SelectTotalMax");
        // After SelectTotalMax, at least one filled bar is drawn black.
        Assert.Contains(bars, b => b.color == Color.black && b.fillAmount > 0);
        Assert.Contains("graphTitle: Age", Run("press age", "show"));
        // Pressing the shown graph's button again closes it, and the year text reads 60 after the
        // 60-second run.
        shown = Run("press age", "show");
        Assert.DoesNotContain("graphTitle", shown);
        Assert.Contains("yearText: Year: 60", shown);

        // With no nation left, each graph of the current rankings empties its bars.
        Wars.activeNations.Clear();
        // Each ordering is pressed while the list is empty, and Dispose's check on errors also
        // catches any exception this raises.
        Run("press size", "press SelectMax", "press SelectMin", "press age", "press SelectMax", "wait 1");
        Assert.All(bars, b => Assert.Equal(0f, b.fillAmount));
    }

    [Fact]
    public void BottomTogglesHidePopupsShowArmiesColourCrossingsAndPause()
    {
        string[] rows = Island(60, 40);
        // Column 30 becomes '+' crossable water down the whole map, splitting the island in two.
        for (int y = 0; y < rows.Length; y++) rows[y] = rows[y].Substring(0, 30) + "+" + rows[y].Substring(31);
        Played(60, rows);
        Assert.Contains("[button] ClickNation1", Run("show"));
        Run("press popups");
        Assert.DoesNotContain("ClickNation1", Run("show"));
        // A hidden popup's button can no longer be pressed.
        Assert.Contains("no such control", Run("press ClickNation1"));
        // The army chosen stands on a tile where isEmpty() holds, and it stays hidden until the
        // armies toggle is on.
        SpriteRenderer plain = Object.FindObjectsOfType<Army>().Where(a => Map.grid.GetValue(a.x, a.y).isEmpty()).Select(a => a.GetComponent<SpriteRenderer>()).First();
        Assert.False(plain.enabled);
        Run("press armies");
        Assert.True(plain.enabled);
        // Rows 0, 1, 38 and 39 are margin, so the search covers y from 2 to 37 for a crossing tile
        // that a nation holds.
        LandTile crossing = Enumerable.Range(2, 36).Select(y => Map.grid.GetValue(30, y)).First(t => t.nation != null);
        // Crossings held by a nation are tinted at alpha 0.4 until the toggle clears them to 0.
        Assert.Equal(0.4f, Map.GetColor(crossing.x, crossing.y).a, 3);
        Run("press crossings");
        Assert.Equal(0f, Map.GetColor(crossing.x, crossing.y).a);
        Run("press pause");
        Assert.True(Settings.gamePaused);
        Assert.Equal(1, Active("pauseIcon"));

        // Hidden and shown again, the panels' toggles still work.
        HideAndShow("statsCanvas");
        Assert.Contains("graphTitle: Size", Run("press size", "show"));
    }

    [Fact]
    public void SpeedStepsByHalvesWithinItsEndsAndWaitsWhilePaused()
    {
        Played(2);
        // Each press adds 0.5, going from 1 to 1.5 to 2, where the faster button stops being
        // interactable.
        string shown = Run("press faster", "press faster", "show");
        Assert.Contains("speedText: Speed: 2x", shown);
        Assert.Contains("[button] faster (not interactable)", shown);
        Assert.Equal(2f, Time.timeScale);
        // Three half steps down from 2 reach 0.5, the lower end.
        Run("press slower", "press slower", "press slower");
        Assert.Contains("[button] slower (not interactable)", Run("show"));
        Assert.Equal(0.5f, Time.timeScale);
        // While paused, faster moves the chosen speed from 0.5 to 1, but time stays stopped until
        // Space resumes it at 1.
        Run("key Space", "press faster");
        Assert.Contains("speedText: Speed: 1x", Run("show"));
        Assert.Equal(0f, Time.timeScale);
        Run("key Space");
        Assert.Equal(1f, Time.timeScale);

        // Hidden and shown again, the panel's buttons still work.
        HideAndShow("TimeAdjust");
        Run("press faster");
        // From 1, one more step gives 1.5.
        Assert.Equal(1.5f, Time.timeScale);
    }

    [Fact]
    public void SpacePausesEscapeAndPOpenTheMenuAndMuteSilencesOnlyGameSounds()
    {
        Played(2);
        Run("key Space");
        Assert.True(Settings.gamePaused && Time.timeScale == 0 && Active("pauseIcon") == 1);
        // Resuming from the menu keeps time stopped, because the game is still paused.
        Run("key Escape", "press OnResume");
        Assert.Equal(0f, Time.timeScale);
        Run("key Space");
        Assert.True(!Settings.gamePaused && Active("pauseIcon") == 0);
        Run("key P");
        Assert.True(Active("menu") == 1 && Time.timeScale == 0);
        Run("key Escape");
        // Closing the menu opened by P restores time, since the game was not paused.
        Assert.True(Active("menu") == 0 && Time.timeScale == 1);
        Run("key Escape", "press muteTgl", "press OnResume");
        string heard = Run("press size", "wait 60");
        Assert.Contains("[sound] buttonClick", heard);
        // Wars did happen during the minute, so the missing war, peace and death sounds come from
        // mute, while the button click still plays.
        Assert.True(Wars.activeNations.Sum(n => n.totalWars) > 0);
        Assert.DoesNotContain("[sound] warDeclaration", heard);
        Assert.DoesNotContain("[sound] peaceResolution", heard);
        Assert.DoesNotContain("[sound] death", heard);
    }

    [Fact]
    public void CameraPansWithinTheMapAndZoomsWithinLimits()
    {
        Played(1);
        // Panning far left and down stops at the map's lower-left limit, which sits at world zero
        // here.
        Run("hold LeftArrow 3", "hold DownArrow 3", "wait 3");
        Assert.True(Camera2D.magnitude < 0.1f);
        AssertZoomStaysWithinLimits();
    }

    [Fact]
    public void EventPopupsNameTheirTwoNationsAndGoAfterTwentySeconds()
    {
        WriteMap("island.png", Island(40, 30));
        Commands.Start();
        // Three nations are placed by hand at (6, 6), (33, 6) and (20, 24).
        Run("press StartGame", "wait 1.5", "press spawnButton", "click 6 6", "click 33 6", "click 20 24");
        Run("press spawnDoneBtn", "press allowAlliancesTgl", "press setupDoneBtn", "wait 14");
        Nation a = Map.grid.GetValue(6, 6).nation, c = Map.grid.GetValue(20, 24).nation;
        Run("click 6 6", "press manualAllyTgl", "click 20 24", "press manualBreakAllyBtn");
        // The tile three to the east of a's capital is made one of a's cities before the manual
        // revolt.
        LandTile city = Map.grid.GetValue(a.capital.x + 3, a.capital.y);
        city.type = LandTile.Type.City;
        a.cities.Add(city);
        string shown = Run("wait 0.1", "press manualRevoltBtn", "show");
        Nation revolt = a.revoltedNations[0];
        Assert.Contains($"text1: Alliance:\n[button] ClickNation1\nClickNation1Label: {a.name}\ntext2: and\n[button] ClickNation2\nClickNation2Label: {c.name}", shown);
        Assert.Contains($"text1: Alliance broken:\n[button] ClickNation1\nClickNation1Label: {a.name}\ntext2: and\n[button] ClickNation2\nClickNation2Label: {c.name}", shown);
        Assert.Contains($"text1: Revolt in\n[button] ClickNation1\nClickNation1Label: {a.name}\ntext2: ->\n[button] ClickNation2\nClickNation2Label: {revolt.name}\ntext3: was formed", shown);
        // Thirty paused seconds do not age the popups; after 19 running seconds the
        // broken-alliance popup is still shown, and 1.5 more remove it, so it lasts about 20
        // seconds of play.
        Run("key Space", "wait 30", "key Space", "wait 19");
        Assert.Contains("Alliance broken:", Run("show"));
        Assert.DoesNotContain("Alliance broken:", Run("wait 1.5", "show"));
    }

    [Fact]
    public void BiggestNationMarkerSitsOnItsCapital()
    {
        Played(30);
        Transform marker = Named("BiggestNationHighlight")[0].transform;
        Nation biggest = Wars.activeNations.Aggregate((x, y) => y.area > x.area ? y : x);
        // Passing true places the marker at the capital cell's centre.
        Assert.Equal(Map.grid.GetWorldPosition(biggest.capital, true), marker.position);
        Assert.True(marker.GetComponent<SpriteRenderer>().enabled);
    }

    [Fact]
    public void FpsCounterShowsFramesPerSecond()
    {
        // The counter must read 59 or 60 after 2.5 seconds.
        Assert.Matches(new Regex(@"FPSCounter: (59|60) fps"), Run("press StartGame", "wait 2.5", "show"));
    }
}
