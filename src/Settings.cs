using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Global game state, shared across scenes and read and written directly by other scripts. It holds
/// the session phase, pause and speed, display toggles, map selection and rule switches.
/// </summary>
public static class Settings
{

    public enum GameState { ManualSpawning, Planning, Active };

    public static GameMap selectedMap;
    public static Texture2D mapToEdit;
    public static string wipMapPath;

    public static GameState gameState;

    public static int numberOfNationsOnField = 50;
    public static float dayZeroTime = 0;
    public static int kingdomThreshold = 14;
    public static int empireThreshold = 40;

    public static bool gamePaused = false;
    public static float gameSpeed = 1;

    public static bool displayTroops = false;
    public static bool displayCrossings = false;

    public static bool muteOn = false;

    public static bool isSpawningNation = false;

    public static List<Texture2D> customMaps = new List<Texture2D>();
    /// <summary>
    /// Built once from Application.dataPath when the class is first used.
    /// </summary>
    public static string customMapFolder = $"{Application.dataPath}/CustomMaps";

    public static bool allowRevolts = true;
    public static bool allowAlliances = true;


    /// <summary>
    /// Resets only the per-session fields. The nation count, thresholds, selected map and custom
    /// map list keep their current values. Crossings are turned on even though their static default
    /// is false.
    /// </summary>
    public static void NewGame()
    {
        gameState = GameState.ManualSpawning;
        gameSpeed = 1;
        gamePaused = false;
        displayTroops = false;
        displayCrossings = true;
        allowRevolts = true;
        allowAlliances = true;
        isSpawningNation = false;
    }
}
