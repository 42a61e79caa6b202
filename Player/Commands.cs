using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The typed commands that stand in for the mouse and keyboard, each run as frames of the engine.
/// </summary>
public static class Commands
{
    public static Action<string> output = Console.WriteLine;
    public static Action<string> errorOutput = Console.Error.WriteLine;
    public static bool stopped;

    /// <summary>Registers the scenes and loads scene 0.</summary>
    public static void Start()
    {
        Engine.log = s => output(s);
        Engine.errorLog = s => errorOutput(s);
        Engine.Reset();
        stopped = false;
        Scenes.Register();
        Engine.LoadScene(0);
        Frames(1);
    }

    public static void Run(string line)
    {
        string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || stopped) return;
        try
        {
            switch (words[0])
            {
                case "wait": Frames(Mathf.RoundToInt(Number(words[1]) * 60)); break;
                case "key": Key(Enum.Parse<KeyCode>(words[1]), 0); break;
                case "hold": Key(Enum.Parse<KeyCode>(words[1]), Mathf.RoundToInt(Number(words[2]) * 60)); break;
                case "click": Drag((int)Number(words[1]), (int)Number(words[2]), (int)Number(words[1]), (int)Number(words[2])); break;
                case "drag": Drag((int)Number(words[1]), (int)Number(words[2]), (int)Number(words[3]), (int)Number(words[4])); break;
                case "scroll": Scroll((int)Number(words[1])); break;
                case "press": Press(words[1], words.Length > 2 ? (int)Number(words[2]) : 1); break;
                case "set": SetValue(words[1], Rest(line, words)); break;
                case "hover": Point(words[1], true); break;
                case "leave": Point(words[1], false); break;
                case "show": Show(); break;
                case "shot": Shot(words[1]); break;
                case "quit": stopped = true; break;
                default: output("unknown command: " + words[0]); break;
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException)
        {
            output("cannot read: " + line.Trim());
        }
    }

    /// <summary>What follows the name, as typed: one space after the name, the rest kept.</summary>
    static string Rest(string line, string[] words)
    {
        string rest = line.TrimStart().Substring(words[0].Length).TrimStart().Substring(words[1].Length);
        return rest.StartsWith(" ") ? rest.Substring(1) : rest;
    }

    static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

    static void Frames(int count, Action beforeEach = null)
    {
        for (int i = 0; i < count && !stopped; i++)
        {
            beforeEach?.Invoke();
            Engine.Frame();
            if (Engine.quitRequested) stopped = true;
        }
    }

    static void Key(KeyCode key, int heldFrames)
    {
        Input.SetKey(key, true);
        Frames(Math.Max(1, heldFrames));
        Input.SetKey(key, false);
        Frames(1);
    }

    static void Scroll(int notches)
    {
        Frames(Math.Abs(notches), () => Input.mouseScrollDelta = new Vector2(0, Math.Sign(notches)));
    }

    static SimpleGrid<LandTile> MapGrid => Engine.sceneIndex == 1 ? Map.grid : null;
    static SimpleGrid<int> EditorGrid => Engine.sceneIndex == 2 ? Editor.grid : null;

    static Vector3 TileCentre(int x, int y)
    {
        if (MapGrid != null) return MapGrid.GetWorldPosition(x, y, true);
        return EditorGrid.GetWorldPosition(x, y, true);
    }

    /// <summary>Holds the left button over one tile and moves a tile a frame to the other, then lets go.</summary>
    static void Drag(int x1, int y1, int x2, int y2)
    {
        if (MapGrid == null && EditorGrid == null)
        {
            output("no map is shown");
            return;
        }
        int steps = Math.Max(Math.Abs(x2 - x1), Math.Abs(y2 - y1));
        for (int i = 0; i <= steps && !stopped; i++)
        {
            float t = steps == 0 ? 0 : (float)i / steps;
            Vector3 world = TileCentre((int)Math.Round(x1 + (x2 - x1) * t), (int)Math.Round(y1 + (y2 - y1) * t));
            Input.mousePosition = Camera.main.WorldToScreenPoint(world);
            if (i == 0) Input.SetMouseButton(0, true);
            Frames(1);
        }
        Input.SetMouseButton(0, false);
        Frames(1);
    }

    /// <summary>Active objects in the order show lists them, leaving out what a transparent canvas group hides.</summary>
    static List<GameObject> Visible(bool reachableOnly)
    {
        List<GameObject> found = new List<GameObject>();
        foreach (GameObject go in Engine.Objects.ToList())
            if (go.transform.parent == null) Walk(go, reachableOnly, found);
        return found;
    }

    static void Walk(GameObject go, bool reachableOnly, List<GameObject> found)
    {
        if (!go.activeSelf) return;
        CanvasGroup group = go.GetComponent<CanvasGroup>();
        if (group != null && (group.alpha <= 0 || (reachableOnly && !group.blocksRaycasts))) return;
        found.Add(go);
        for (int i = 0; i < go.transform.childCount; i++) Walk(go.transform.GetChild(i).gameObject, reachableOnly, found);
    }

    static T Find<T>(string name, int n = 1) where T : Component
    {
        List<T> matches = Visible(true).Where(go => go.name == name).Select(go => go.GetComponent<T>()).Where(c => c != null).ToList();
        if (n < 1 || n > matches.Count)
        {
            output("no such control: " + name + (n > 1 ? " " + n : ""));
            return null;
        }
        return matches[n - 1];
    }

    /// <summary>Clicks a button or flips a toggle, as the pointer over the control.</summary>
    static void Press(string name, int n)
    {
        Selectable control = Find<Selectable>(name, n);
        if (control == null) return;
        if (!control.interactable)
        {
            output(name + " is not interactable");
            return;
        }
        OverUI(() =>
        {
            if (control is Button button) button.onClick.Invoke();
            else if (control is Toggle toggle) toggle.isOn = !toggle.isOn;
            else output(name + " cannot be pressed");
        });
    }

    static void SetValue(string name, string value)
    {
        Selectable control = Find<Selectable>(name);
        if (control == null) return;
        if (!control.interactable)
        {
            output(name + " is not interactable");
            return;
        }
        OverUI(() =>
        {
            if (control is Slider slider) slider.value = Number(value);
            else if (control is TMP_InputField field) field.text = value;
            else output(name + " takes no value");
        });
    }

    static void Point(string name, bool enter)
    {
        GameObject target = Visible(true).FirstOrDefault(go => go.name == name);
        if (target == null)
        {
            output("no such object: " + name);
            return;
        }
        PointerEventData data = new PointerEventData(EventSystem.current);
        OverUI(() =>
        {
            foreach (Component c in target.GetComponents<Component>())
            {
                if (enter && c is IPointerEnterHandler e) e.OnPointerEnter(data);
                if (!enter && c is IPointerExitHandler x) x.OnPointerExit(data);
            }
        });
    }

    /// <summary>The action runs in a frame while the pointer is over UI; an exception goes to the error output.</summary>
    static void OverUI(Action action)
    {
        EventSystem.pointerOverUI = true;
        try { action(); }
        catch (Exception e) { errorOutput(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace); }
        Frames(1);
        EventSystem.pointerOverUI = false;
    }

    /// <summary>Every active text, each control with its name and state, and the camera.</summary>
    static void Show()
    {
        foreach (GameObject go in Visible(false))
        {
            foreach (Component c in go.GetComponents<Component>())
            {
                string state = Describe(c);
                if (state != null) output(state);
            }
        }
        Camera cam = Camera.main;
        if (cam == null) return;
        string tile = MapGrid != null ? " tile " + Tile(MapGrid, cam.transform.position) : EditorGrid != null ? " tile " + Tile(EditorGrid, cam.transform.position) : "";
        output("camera:" + tile + " size " + cam.orthographicSize.ToString("0.00", CultureInfo.InvariantCulture));
    }

    static string Tile<T>(SimpleGrid<T> grid, Vector3 position)
    {
        grid.GetXY(position, out int x, out int y);
        return x + "," + y;
    }

    static string Describe(Component c)
    {
        string off = c is Selectable s && !s.interactable ? " (not interactable)" : "";
        switch (c)
        {
            case TextMeshPro t: return t.text.Length > 0 && MapGrid != null ? c.name + ": " + t.text + " at tile " + Tile(MapGrid, (c.transform.parent ?? c.transform).position) : null;
            case TMP_Text t: return t.text.Length > 0 ? c.name + ": " + t.text : null;
            case Text t: return t.text.Length > 0 ? c.name + ": " + t.text : null;
            case Button _: return "[button] " + c.name + off;
            case Toggle t: return "[toggle] " + c.name + (t.isOn ? " on" : " off") + off;
            case Slider t: return "[slider] " + c.name + " = " + t.value.ToString(CultureInfo.InvariantCulture) + " (" + t.minValue.ToString(CultureInfo.InvariantCulture) + ".." + t.maxValue.ToString(CultureInfo.InvariantCulture) + ")" + off;
            case TMP_InputField t: return "[input] " + c.name + " = \"" + t.text + "\"" + off;
            case Scrollbar t: return "[scrollbar] " + c.name + " = " + t.value.ToString("0.00", CultureInfo.InvariantCulture);
            default: return null;
        }
    }

    /// <summary>Writes the texture that the map shows.</summary>
    static void Shot(string file)
    {
        MeshRenderer renderer = Engine.sceneIndex == 1 ? UnityEngine.Object.FindObjectsOfType<Map>().FirstOrDefault()?.GetComponent<MeshRenderer>()
            : UnityEngine.Object.FindObjectsOfType<Editor>().FirstOrDefault()?.GetComponent<MeshRenderer>();
        if (!(renderer?.material.mainTexture is Texture2D texture))
        {
            output("no map is shown");
            return;
        }
        texture.SaveShown(file);
        output("wrote " + file);
    }
}
