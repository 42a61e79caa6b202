/*
 * Plays the game scene from the Player. Each test writes a map picture to mapFolder, calls
 * Commands.Start, and then runs text commands: it spawns nations, sets up the session and lets
 * time pass with "wait". It checks Map.grid, Wars.activeNations, Settings and the "show" listing.
 * Some tests press Space and then call Wars.Attack or ActionService directly on a hand-built
 * situation, so that one rule is checked at a time. At reads which nation owns a tile.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>The game scene's setup, simulation and god mode, run from the Player.</summary>
public class GameTests : PlayerTest
{
    static Nation At(int x, int y) => Map.grid.GetValue(x, y).nation;

    /// <summary>The first texts of the event popups on screen, such as "Revolt in".</summary>
    static IEnumerable<string> PopupTexts() =>
        Object.FindObjectsOfType<TextPopup>().Select(p => p.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text + p.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text);

    [Fact]
    public void MapIsReadFromThePictureAndShowsLandWaterAndNations()
    {
        string[] rows = Island(30, 20);
        // Two cells in picture row 10 are overwritten with '+'. With 20 rows that row lands on y 9
        // (20 - 1 - 10), which is why (15, 9) is checked as walkable but not land.
        rows[10] = rows[10].Substring(0, 15) + "++" + rows[10].Substring(17);
        WriteMap("island.png", rows);
        Commands.Start();
        // A 30 by 20 picture gives the 600 tiles in the report.
        Assert.Contains("600 tiles, 414 land tiles.", Run("press StartGame", "wait 1.5"));
        Assert.True(Map.grid.GetValue(15, 9).walkable && !Map.grid.GetValue(15, 9).land && !Map.grid.GetValue(0, 0).walkable);
        // One nation is spawned at (5, 5) before the screenshot is saved, so that pixel carries an
        // opaque nation colour rather than white.
        Run("press spawnButton", "click 5 5", "shot " + mapFolder + "/shot.bin");
        Texture2D shot = new Texture2D(1, 1);
        shot.LoadImage(System.IO.File.ReadAllBytes(mapFolder + "/shot.bin"));
        // Unowned land is white, while water at (0, 0) and the walkable non-land tile at (15, 9)
        // are fully transparent.
        Assert.Equal(Color.white, shot.GetPixel(8, 8));
        Assert.Equal(new Color(0, 0, 0, 0), shot.GetPixel(0, 0));
        Assert.Equal(new Color(0, 0, 0, 0), shot.GetPixel(15, 9));
        Assert.Equal(1f, shot.GetPixel(5, 5).a);
        Assert.NotEqual(Color.white, shot.GetPixel(5, 5));
    }

    [Fact]
    public void SpawnModePlacesNationsOnFreeLandAndOtherwiseClicksSelect()
    {
        WriteMap("island.png", Island(40, 30));
        Commands.Start();
        Run("press StartGame", "wait 1.5");
        Assert.Contains("spawnButtonLabel: Stop Spawning", Run("press spawnButton", "show"));
        // (0, 0) is water and the second click lands on an owned tile, so only the first click
        // spawns a nation.
        Run("click 10 10", "click 0 0", "click 10 10");
        Nation nation = Assert.Single(Wars.activeNations);
        Assert.True(Map.grid.GetValue(10, 10).isCapital());
        Assert.Same(nation, At(10, 10));
        Assert.False(string.IsNullOrEmpty(nation.name));
        Assert.Contains("spawnButtonLabel: Spawn Nations", Run("press spawnButton", "show"));
        // With spawning off, a click on a nation's land selects that nation. A click on unowned
        // land clears the selection and spawns nothing.
        Assert.Contains("nationName: " + nation.name, Run("click 10 10", "show"));
        Assert.DoesNotContain("nationName", Run("click 20 20", "show"));
        Assert.Single(Wars.activeNations);
    }

    [Fact]
    public void SettingsPanelStartsAtTheSpawnedCountAndLinksTheThresholds()
    {
        WriteMap("island.png", Island(40, 30));
        Commands.Start();
        Run("press StartGame", "wait 1.5", "press spawnButton", "click 10 10", "click 20 20", "click 30 20");
        string shown = Run("press spawnDoneBtn", "show");
        // The count slider starts at the three nations already placed and cannot go below them.
        Assert.Contains("[slider] nationCount = 3 (3..50)", shown);
        Run("set kingdomSize 16", "set empireSize 10");
        // Setting kingdomSize to 16 raises the empire slider's minimum to 16, so empireSize 10
        // becomes 16. That in turn caps kingdomSize at 16, so 18 is clamped. The texts show slider
        // values times 50: 16 gives 800.
        shown = Run("set kingdomSize 18", "show");
        Assert.Contains("[slider] kingdomSize = 16 (0..16)", shown);
        Assert.Contains("[slider] empireSize = 16 (16..18)", shown);
        Assert.Contains("kSizeText: 800", shown);
        Assert.Contains("eSizeText: 800", shown);
        Run("press allowRevoltsTgl", "press allowAlliancesTgl");
        Assert.False(Settings.allowRevolts || Settings.allowAlliances);
        // Time stands still during setup. After setupDoneBtn, two seconds of waiting reach year 2,
        // one year per second.
        Assert.Equal(0f, Time.timeScale);
        Run("press setupDoneBtn", "wait 2");
        Assert.Equal(Settings.GameState.Active, Settings.gameState);
        Assert.Contains("yearText: Year: 2", Run("show"));

        // A new session starts from the map's thresholds, whatever the last one set.
        Run("key Escape", "press OnRestart", "press OnRestartConfirm", "wait 1.5", "press spawnDoneBtn", "set kingdomSize 0", "wait 0.1", "set empireSize 5");
        shown = Run("key Escape", "press OnRestart", "press OnRestartConfirm", "wait 1.5", "press spawnDoneBtn", "show");
        // 700 and 900 are slider values 14 and 18 at 50 each, not the 0 and 5 set in the session
        // before.
        Assert.Contains("kSizeText: 700", shown);
        Assert.Contains("eSizeText: 900", shown);
    }

    [Fact]
    public void NationsSpreadWarAllyRevoltAndFallAsTheYearsPass()
    {
        WriteMap("island.png", Island(60, 40));
        // A fixed seed makes the 120-year run repeat the same sequence of events.
        Random.InitState(71);
        Commands.Start();
        StartGame(12, (8, 8), (50, 30));
        Run("wait 0.1");
        Assert.Equal(12, Wars.activeNations.Count);
        HashSet<Nation> all = new HashSet<Nation>(Wars.activeNations);
        HashSet<string> popups = new HashSet<string>();
        Dictionary<Nation, LandTile> capitals = all.ToDictionary(n => n, n => n.capital);
        bool dragged = false, capitalMoved = false;
        // Each pass waits one second, which is one game year. It then collects every nation seen
        // and the popups on screen, and notes whether an allied nation shares an enemy with its
        // alliance or whether a capital moved.
        for (int second = 0; second < 120; second++)
        {
            Run("wait 1");
            popups.UnionWith(PopupTexts());
            foreach (Nation n in Wars.activeNations)
            {
                all.Add(n);
                dragged |= n.alliance != null && n.wars.Any(w => n.alliance.wars.Any(a => a.enemy == w.enemy));
                // Nations born during the run, such as revolts, have no earlier capital on record,
                // so TryGetValue skips them the first time they are seen.
                capitalMoved |= capitals.TryGetValue(n, out LandTile c) && c != n.capital;
                capitals[n] = n.capital;
            }
        }
        Assert.Contains("yearText: Year: 120", Run("show"));
        // Every surviving nation must hold more than one tile after 120 years.
        Assert.True(all.Where(n => !n.destroyed).All(n => n.area > 1));
        Assert.True(all.Sum(n => n.totalWars) > 10);
        Assert.Contains("Alliance:and", popups);
        Assert.Contains("Alliance broken:and", popups);
        Assert.Contains("Revolt in->", popups);
        Assert.Contains("was destroyed by", popups);
        Assert.True(dragged && capitalMoved);
        // Revolt and conquest links are checked from both sides: a revolt must be listed by its
        // parent, and each destroyed nation by its conqueror.
        Assert.Contains(all, n => n.revoltedFrom != null && n.revoltedFrom.revoltedNations.Contains(n));
        Assert.All(all.Where(n => n.destroyed), n => Assert.Contains(n, n.destroyedBy.destroyedKingdoms));
        Assert.Contains(all, n => n.cities.Count > 0);
        Assert.Contains("[sound] peaceResolution", log.ToString());

        string[] effects = { "warSword", "peacePopup", "deathPopup", "revoltPopup", "alliancePopup", "burn", "smoke", "warPopup" };
        // Collects the effect objects on screen now; after 21 more seconds each must be gone. go
        // == null holds for destroyed objects through Object's overloaded ==.
        List<GameObject> shown = Engine.Objects.Where(go => effects.Contains(go.name)).ToList();
        Assert.NotEmpty(shown);
        Run("wait 21");
        Assert.All(shown, go => Assert.True(go == null, go.name + " stayed"));
    }

    [Fact]
    public void RevoltsAndAlliancesSwitchedOffNeverComeAbout()
    {
        WriteMap("island.png", Island(60, 40));
        Random.InitState(2);
        Commands.Start();
        // The count is set to 12, and both revolts and alliances are switched off before setup
        // ends.
        Run("press StartGame", "wait 1.5", "press spawnDoneBtn", "set nationCount 12", "press allowRevoltsTgl", "press allowAlliancesTgl", "press setupDoneBtn");
        HashSet<Nation> all = new HashSet<Nation>();
        for (int second = 0; second < 120; second++)
        {
            Run("wait 1");
            all.UnionWith(Wars.activeNations);
            Assert.DoesNotContain(Wars.activeNations, n => n.alliance != null);
        }
        Assert.True(all.Sum(n => n.totalWars) > 10);
        // Wars still happen, but no nation ever revolted or built up revolt pressure.
        Assert.DoesNotContain(all, n => n.revoltedFrom != null || n.revoltPercent > 0);
    }

    [Fact]
    public void GodModeActsOnTheSelectedNationWithoutChangingTheSelection()
    {
        WriteMap("island.png", Island(40, 30));
        Commands.Start();
        Run("press StartGame", "wait 1.5", "press spawnButton", "click 6 6", "click 33 6", "click 20 24");
        Run("press spawnDoneBtn", "press allowAlliancesTgl", "press setupDoneBtn", "wait 14", "key Space");
        Nation a = At(6, 6), b = At(33, 6), c = At(20, 24);
        // Makes peace with each of a's current enemies. The loop runs over a copy because peace
        // removes entries from a.wars.
        foreach (War war in a.wars.ToList()) Run("click 6 6", "press manualPeaceTgl", $"click {war.enemy.capital.x} {war.enemy.capital.y}");
        Run("click 6 6", "press godModeBtn");
        // With a at peace, the peace toggle has nothing to act on and is disabled.
        Assert.Contains("[toggle] manualPeaceTgl off (not interactable)", Run("show"));
        Run("press manualAttackTgl", "click 33 6");
        Assert.Contains(a.wars, w => w.enemy == b);
        string shown = Run("show");
        Assert.Contains("nationName: " + a.name, shown);
        // The attack toggle switches itself off after one use, and a stays selected.
        Assert.Contains("[toggle] manualAttackTgl off", shown);
        Run("press manualPeaceTgl", "click 33 6");
        Assert.DoesNotContain(a.wars, w => w.enemy == b);
        Run("press manualAllyTgl", "click 20 24");
        Assert.Same(c, a.alliance);
        shown = Run("show");
        Assert.Contains("nationName: " + a.name, shown);
        Assert.Contains("[toggle] manualAllyTgl off (not interactable)", shown);
        Run("press manualBreakAllyBtn");
        Assert.Null(a.alliance);
        Assert.Null(c.alliance);
        // a has no cities yet, so the revolt is refused. The test then marks a tile three east of
        // the capital as a City, and "wait 0.1" runs before the button is pressed again.
        Assert.Contains("manualRevoltBtn is not interactable", Run("press manualRevoltBtn"));
        LandTile city = Map.grid.GetValue(a.capital.x + 3, a.capital.y);
        city.type = LandTile.Type.City;
        a.cities.Add(city);
        Run("wait 0.1", "press manualRevoltBtn");
        Nation revolt = Assert.Single(a.revoltedNations);
        Assert.Same(a, revolt.revoltedFrom);
        Assert.Contains("nationName: " + a.name, Run("show"));
    }

    [Fact]
    public void TakingCapitalsMovesThemToCoresDestroysNationsAndReturnsRevoltsAndCities()
    {
        WriteMap("island.png", Island(40, 30));
        Commands.Start();
        StartGame(2, (6, 6), (33, 20));
        Run("wait 12", "key Space");
        Nation a = At(6, 6), b = At(33, 20);
        // A core at (34, 21) gives b a place to move its capital to when the old one falls.
        LandTile oldCapital = b.capital, core = Map.grid.GetValue(34, 21);
        core.nation = b;
        core.type = LandTile.Type.Core;
        b.cores.Add(core);
        a.wars.Clear();
        b.wars.Clear();
        // Replaces the spawned wars with one war of length 100 in each direction.
        a.wars.Add(new War(b, 100, false));
        b.wars.Add(new War(a, 100, false));
        // Taking b's capital moves it to the core, leaves the old capital as an empty tile owned
        // by a, ends the war on both sides and leaves a with one city.
        Wars.Attack(a.capital, 6, 6, oldCapital.x, oldCapital.y);
        Assert.Same(core, b.capital);
        Assert.True(core.isCapital() && oldCapital.isEmpty() && b.cores.Count == 0);
        Assert.Same(a, oldCapital.nation);
        Assert.Empty(b.wars);
        Assert.Empty(a.wars);
        Assert.Single(a.cities);
        a.wars.Add(new War(b, 100, false));
        // With no core left, taking the new capital destroys b and clears every tile b held.
        Wars.Attack(a.capital, 6, 6, core.x, core.y);
        Assert.True(b.destroyed && b.destroyedBy == a && !Wars.activeNations.Contains(b));
        Assert.Contains(b, a.destroyedKingdoms);
        Assert.DoesNotContain(Map.GetLandTiles(), t => t.nation == b);

        ActionService.ManualRevolt(a);
        Nation revolt = Assert.Single(a.revoltedNations);
        LandTile revoltCapital = revolt.capital;
        a.wars.Add(new War(revolt, 100, true));
        Wars.Attack(a.capital, 6, 6, revoltCapital.x, revoltCapital.y);
        // Taking a revolt's capital destroys the revolt and gives the tile back to a as a core,
        // with a as rightful owner.
        Assert.True(revolt.destroyed && revoltCapital.isCore() && revoltCapital.rightfulOwner == a);
        Assert.Contains(revoltCapital, a.cores);

        LandTile own = Map.grid.GetValue(20, 2), other = Map.grid.GetValue(21, 2);
        own.nation = other.nation = null;
        own.type = other.type = LandTile.Type.City;
        own.rightfulOwner = a;
        // An unowned city whose rightful owner is a becomes a core of a when taken, while the one
        // without an owner becomes an ordinary city of a.
        Wars.Attack(a.capital, 6, 6, 20, 2);
        Wars.Attack(a.capital, 6, 6, 21, 2);
        Assert.True(own.isCore() && a.cores.Contains(own));
        Assert.True(other.isCity() && a.cities.Contains(other));
    }

    [Fact]
    public void WarsDragAlliesInBreakAlliancesAttackedTooOftenAndEndAfterTheirLength()
    {
        WriteMap("island.png", Island(40, 30));
        Commands.Start();
        StartGame(3, (6, 6), (33, 6), (20, 24));
        Run("wait 14", "key Space");
        Nation a = At(6, 6), b = At(33, 6), c = At(20, 24);
        // Clears wars, alliances and revolt pressure, so the numbers checked next start from zero.
        foreach (Nation n in Wars.activeNations)
        {
            n.wars.Clear();
            n.alliance = null;
            n.revoltPercent = 0;
        }
        ActionService.ManualAlly(a, c);
        ActionService.ManualAttack(a, b);
        Assert.Contains(a.wars, w => w.enemy == b);
        Assert.Contains(c.wars, w => w.enemy == b);
        // Both terms use a's city count; with 2 cities, a gets 8 and b gets 4.
        Assert.Equal(2f + 3 * a.cities.Count, a.revoltPercent);
        Assert.Equal(2f + a.cities.Count, b.revoltPercent);
        // Three attacks on the ally leave the alliance standing. The fourth breaks it for both
        // sides and shows a popup.
        for (int i = 0; i < 3; i++) ActionService.ManualAttack(a, c);
        Assert.Same(c, a.alliance);
        ActionService.ManualAttack(a, c);
        Assert.Null(a.alliance);
        Assert.Null(c.alliance);
        Assert.Contains("Alliance broken:and", PopupTexts());

        // Every war is shortened to half a second, and Space is pressed again before the wait,
        // after which all wars have ended within one second. a's revolt pressure must also have
        // dropped by at least 0.04.
        foreach (War war in a.wars.Concat(b.wars).Concat(c.wars)) war.length = 0.5f;
        float pressure = a.revoltPercent;
        Run("key Space", "wait 1");
        Assert.True(a.wars.Count == 0 && b.wars.Count == 0 && c.wars.Count == 0);
        Assert.InRange(a.revoltPercent, 0, pressure - 0.04f);
    }

    [Fact]
    public void PauseMenuAsksBeforeRestartingOrQuitting()
    {
        WriteMap("island.png", Island(40, 30));
        Commands.Start();
        StartGame(3, (6, 6));
        Run("wait 2", "key Escape");
        Assert.Contains("[button] OnRestartNo", Run("press OnRestart", "show"));
        Assert.Contains("[button] OnRestart", Run("press OnRestartNo", "show"));
        // Confirming a restart stays in scene 1, with no nations and back in manual spawning. Only
        // the quit confirmation goes to scene 0.
        Run("press OnRestart", "press OnRestartConfirm", "wait 1.5");
        Assert.Equal(1, Engine.sceneIndex);
        Assert.Empty(Wars.activeNations);
        Assert.Contains("[button] spawnButton", Run("show"));
        Assert.Equal(Settings.GameState.ManualSpawning, Settings.gameState);
        Run("key Escape", "press OnQuit", "press OnQuitNo");
        Assert.Equal(1, Engine.sceneIndex);
        Run("press OnQuit", "press OnQuitConfirm", "wait 1.5");
        Assert.Equal(0, Engine.sceneIndex);
    }
}
