using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// Runs the Player's scenes and commands in-process, with custom maps in a temporary folder and a
/// fixed random seed.
/// </summary>
public abstract class PlayerTest : IDisposable
{
    protected readonly StringBuilder log = new StringBuilder();
    protected readonly List<string> errors = new List<string>();
    protected readonly string mapFolder = Path.Combine(Path.GetTempPath(), "maps-" + Guid.NewGuid().ToString("N"));

    protected PlayerTest()
    {
        Directory.CreateDirectory(mapFolder);
        Settings.customMapFolder = mapFolder;
        Settings.customMaps = new List<Texture2D>();
        Settings.selectedMap = null;
        Settings.mapToEdit = null;
        Settings.wipMapPath = "";
        Settings.muteOn = false;
        UnityEngine.Random.InitState(7);
        Commands.output = s => log.AppendLine(s);
        Commands.errorOutput = errors.Add;
        Commands.Start();
    }

    /// <summary>Runs the commands and returns what they printed.</summary>
    protected string Run(params string[] commands)
    {
        int start = log.Length;
        foreach (string command in commands) Commands.Run(command);
        return log.ToString(start, log.Length - start);
    }

    /// <summary>Writes a PNG map: rows drawn top down, '#' land, '+' crossable water, anything else water.</summary>
    protected string WriteMap(string file, params string[] rows)
    {
        Texture2D texture = new Texture2D(rows[0].Length, rows.Length);
        Color[] pixels = new Color[texture.width * texture.height];
        for (int y = 0; y < texture.height; y++)
        {
            for (int x = 0; x < texture.width; x++)
            {
                char c = rows[texture.height - 1 - y][x];
                pixels[y * texture.width + x] = c == '#' ? Color.black : c == '+' ? Color.gray : Color.white;
            }
        }
        texture.SetPixels(pixels);
        string path = Path.Combine(mapFolder, file);
        File.WriteAllBytes(path, texture.EncodeToPNG());
        return path;
    }

    /// <summary>A map of water with a land rectangle and, given a gap, a crossing column splitting it.</summary>
    protected static string[] Island(int width, int height, int margin = 2)
    {
        return Enumerable.Range(0, height).Select(y => new string(Enumerable.Range(0, width)
            .Select(x => x >= margin && y >= margin && x < width - margin && y < height - margin ? '#' : '.').ToArray())).ToArray();
    }

    /// <summary>Active objects called name.</summary>
    protected static List<GameObject> Named(string name)
    {
        return Engine.Objects.Where(go => go.name == name && go.activeInHierarchy).ToList();
    }

    /// <summary>Hides the active object called name and shows it again, as a panel is hidden and shown.</summary>
    protected static void HideAndShow(string name)
    {
        GameObject panel = Named(name).Single();
        panel.SetActive(false);
        panel.SetActive(true);
    }

    /// <summary>From the menu into the game on the first map, with nations placed on the given tiles and count nations in all.</summary>
    protected string StartGame(int count, params (int x, int y)[] nations)
    {
        Run("press StartGame", "wait 1.5", "press spawnButton");
        foreach (var (x, y) in nations) Run($"click {x} {y}");
        return Run("press spawnDoneBtn", $"set nationCount {count}", "press setupDoneBtn");
    }

    /// <summary>The wheel zooms in to 3 at the most, and the wheel and keypad minus out to 35.</summary>
    protected void AssertZoomStaysWithinLimits()
    {
        Run("scroll 20", "wait 5");
        Xunit.Assert.Equal(3f, Camera.main.orthographicSize, 1);
        Run("scroll -40", "key KeypadMinus", "wait 5");
        Xunit.Assert.Equal(35f, Camera.main.orthographicSize, 1);
    }

    /// <summary>No exception in the game, whatever the test did.</summary>
    public void Dispose()
    {
        Directory.Delete(mapFolder, true);
        Xunit.Assert.Empty(errors);
    }
}
