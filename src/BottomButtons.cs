/*
 * Wires the bottom bar's toggles to display settings, the pause service and the popup canvas, and
 * plays a click sound only when a toggle turns on. Pause works both ways: the toggle calls
 * ActionService.PauseGame, and the ActionService.pauseGame event copies pause changes from
 * elsewhere back onto the toggle.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class BottomButtons : MonoBehaviour
{
    [Header("Left Buttons")]
    [SerializeField] Toggle popups = default;
    [SerializeField] Toggle armies = default;
    [SerializeField] Toggle crossings = default;
    [SerializeField] Toggle pause = default;
    [SerializeField] CanvasGroup popupsCanvas = default;
    [Header("Right Buttons")]
    [SerializeField] Toggle size = default;
    [SerializeField] Toggle age = default;

    void Start()
    {
        // This is set before any listener is attached, so it does not run ShowTextPopups, and the
        // canvas keeps whatever visibility the scene gave it.
        popups.isOn = true;
        pause.onValueChanged.AddListener(PauseGame);
        armies.onValueChanged.AddListener(ShowTroops);
        crossings.onValueChanged.AddListener(ShowCrossings);
        popups.onValueChanged.AddListener(ShowTextPopups);
        size.onValueChanged.AddListener(SelectSize);
        age.onValueChanged.AddListener(SelectAge);
        ActionService.pauseGame += UpdatePause;
    }
    void OnDestroy()
    {
        pause.onValueChanged.RemoveAllListeners();
        armies.onValueChanged.RemoveAllListeners();
        popups.onValueChanged.RemoveAllListeners();
        size.onValueChanged.RemoveAllListeners();
        age.onValueChanged.RemoveAllListeners();
        ActionService.pauseGame -= UpdatePause;
    }
    void UpdatePause(bool newState) 
    {
        // The toggle is set without notifying, so copying an outside pause onto it does not
        // re-enter PauseGame and broadcast the same change again.
        pause.SetIsOnWithoutNotify(newState);
    }
    void PauseGame(bool state)
    {
        PlaySound(state);
        ActionService.PauseGame(state);
    }
    void ShowCrossings(bool state)
    {
        PlaySound(state);
        Settings.displayCrossings = state;
    }
    void ShowTroops(bool state)
    {
        PlaySound(state);
        Settings.displayTroops = state;
    }
    void ShowTextPopups(bool state)
    {
        PlaySound(state);
        // Raycast blocking is switched along with alpha so that a hidden popup layer does not take
        // clicks.
        popupsCanvas.blocksRaycasts = state;
        popupsCanvas.alpha = state ? 1 : 0;
    }
    void SelectSize(bool state)
    {
        PlaySound(state);
        // The graph switch runs on every value change, including turning off; only the sound
        // depends on state.
        ActionService.SwitchGraphGroup(StatsManager.GraphGroup.Area);
    }
    void SelectAge(bool state)
    {
        PlaySound(state);
        ActionService.SwitchGraphGroup(StatsManager.GraphGroup.Age);
    }
    void PlaySound(bool state)
    {
        if(state) SoundManager.Instance.PlayButtonClick();
    }
}
