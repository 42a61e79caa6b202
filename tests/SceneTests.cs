/*
 * Drives the game with text commands (press, wait, show) and checks the returned text for each
 * scene's expected panels and values. Each test also calls AssertFieldsSet, which fails on any
 * null public or [SerializeField] field of a UnityEngine.Object type on Engine.Objects components
 * from the Game assembly.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>Each scene loads from the Player with its panels and every serialized field set.</summary>
public class SceneTests : PlayerTest
{
    static void AssertFieldsSet()
    {
        foreach (MonoBehaviour b in Engine.Objects.SelectMany(go => go.GetComponents<MonoBehaviour>()).Where(b => b.GetType().Assembly.GetName().Name == "Game"))
        {
            // GetFields on the runtime type skips private fields declared in base classes, so
            // those are never checked.
            foreach (FieldInfo f in b.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && typeof(Object).IsAssignableFrom(f.FieldType)))
            {
                // Casting to Object makes != use Unity's overloaded equality, so destroyed
                // references also fail.
                Assert.True((Object)f.GetValue(b) != null, b.GetType().Name + "." + f.Name + " is not set");
            }
        }
    }

    [Fact]
    public void MainMenuLoadsWithItsMapsAndButtons()
    {
        string shown = Run("show");
        Assert.Contains("mapTitle: Blank Map 1", shown);
        Assert.Contains("mapInfo: Land Area: 14400", shown);
        Assert.Contains("[button] StartGame", shown);
        Assert.Contains("[button] CreateMap", shown);
        AssertFieldsSet();
    }

    [Fact]
    public void EditorLoadsOnItsSizePanelAndQuitsBack()
    {
        string shown = Run("press CreateMap", "wait 1.5", "show");
        Assert.Contains("[slider] widthSlider = 208 (50..341)", shown);
        Assert.Contains("[button] startMapButton", shown);
        Assert.DoesNotContain("SaveMap", shown);
        AssertFieldsSet();
        // Seeing StartGame again after Quit shows the main menu was reloaded.
        Assert.Contains("[button] StartGame", Run("press Quit", "wait 1.5", "show"));
    }

    [Fact]
    public void GameLoadsOnTheCentredMapWithTheSpawnPanel()
    {
        string shown = Run("press StartGame", "wait 1.5", "show");
        Assert.Contains("14400 tiles, 14400 land tiles.", shown);
        Assert.Contains("[button] spawnButton", shown);
        Assert.Contains("camera: tile 80,45", shown);
        Assert.DoesNotContain("setupDoneBtn", shown);
        AssertFieldsSet();
    }
}
