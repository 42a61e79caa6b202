/*
 * Static event hub that lets scripts talk without holding references to each other. Each region
 * pairs a public static event with a static method that raises it. Senders such as InputManager
 * call the method, and listeners subscribe with += and unsubscribe with -=. The ?.Invoke in every
 * raiser means a call with no subscribers does nothing and does not throw. Because the events are
 * static, they outlive any scene object, so subscribers must remove their handlers when they go
 * away.
 */
using UnityEngine;

public class ActionService
{
    #region MenuMapsInitialized
    public static event System.Action menuMapsInitialized;
    public static void MenuMapsInitialized() => menuMapsInitialized?.Invoke();

    #endregion


    #region GridInitialized
    public static event System.Action gridInitialized;
    public static void GridInitialized() => gridInitialized?.Invoke();

    #endregion


    #region SpawnManualNation
    /// <summary>
    /// The third Nation argument is part of the event's signature, but SpawnManualNation below
    /// always passes null, so callers can only supply coordinates through this raiser.
    /// </summary>
    public static event System.Action<int, int, Nation> spawnManualNation;
    public static void SpawnManualNation(int x, int y) => spawnManualNation?.Invoke(x, y, null);

    #endregion


    #region ManualNationsSpawned
    public static event System.Action manualNationsSpawned;
    public static void ManualNationsSpawned() => manualNationsSpawned?.Invoke();

    #endregion



    #region RandomNationsSpawned
    public static event System.Action randomNationsSpawned;
    public static void RandomNationsSpawned() => randomNationsSpawned?.Invoke();

    #endregion


    #region PauseGame
    /// <summary>
    /// true asks listeners to pause and false to resume; InputManager.GamePaused is one subscriber
    /// that acts on the flag.
    /// </summary>
    public static event System.Action<bool> pauseGame;
    public static void PauseGame(bool state) => pauseGame?.Invoke(state);

    #endregion

    #region QuitSession
    public static event System.Action quitSession;
    public static void QuitSession() => quitSession?.Invoke();

    #endregion

    #region RestartSession
    public static event System.Action restartSession;
    public static void RestartSession() => restartSession?.Invoke();

    #endregion

    #region ShowTroops
    public static event System.Action<bool> showTroops;
    public static void ShowTroops(bool state) => showTroops?.Invoke(state);

    #endregion


    #region ShowTextPopups
    public static event System.Action<bool> showTextPopups;
    public static void ShowTextPopups(bool state) => showTextPopups?.Invoke(state);

    #endregion

    #region TextPopupCreated
    /// <summary>
    /// Carries no data, so listeners only learn that a popup now exists, not which one.
    /// </summary>
    public static event System.Action textPopupCreated;
    public static void TextPopupCreated() => textPopupCreated?.Invoke();

    #endregion


    #region TextPopupClicked
    public static event System.Action<Nation> textPopupClicked;
    public static void TextPopupClicked(Nation nation) => textPopupClicked?.Invoke(nation);

    #endregion



    #region SwitchGraphGroup
    public static event System.Action<StatsManager.GraphGroup> switchGraphGroup;
    public static void SwitchGraphGroup(StatsManager.GraphGroup groupType) => switchGraphGroup?.Invoke(groupType);

    #endregion


    #region ClickNation
    /// <summary>
    /// Raised with null to mean nothing is selected, for example when a click lands on water or
    /// outside the map.
    /// </summary>
    public static event System.Action<Nation> clickNation;
    public static void ClickNation(Nation n) => clickNation?.Invoke(n);

    #endregion


    #region FocusNation
    public static event System.Action<Nation> focusNation;
    public static void FocusNation(Nation n) => focusNation?.Invoke(n);

    #endregion


    #region ManualAttack
    /// <summary>
    /// The argument order matters: the first Nation is the acting side and the second the target;
    /// ManualPeace and ManualAlly below use the same order.
    /// </summary>
    public static event System.Action<Nation, Nation> manualAttack;
    public static void ManualAttack(Nation attacker, Nation target) => manualAttack?.Invoke(attacker, target);

    #endregion



    #region ManualPeace
    public static event System.Action<Nation, Nation> manualPeace;
    public static void ManualPeace(Nation attacker, Nation target) => manualPeace?.Invoke(attacker, target);

    #endregion


    #region ManualAlly
    public static event System.Action<Nation, Nation> manualAlly;
    public static void ManualAlly(Nation attacker, Nation target) => manualAlly?.Invoke(attacker, target);

    #endregion


    #region ManualBreakAlly
    public static event System.Action<Nation> manualBreakAlly;
    public static void ManualBreakAlly(Nation target) => manualBreakAlly?.Invoke(target);

    #endregion


    #region ManualRevolt
    public static event System.Action<Nation> manualRevolt;
    public static void ManualRevolt(Nation target) => manualRevolt?.Invoke(target);

    #endregion



    #region CancelManualAction
    /// <summary>
    /// InputManager raises this on every Escape or P press before it opens or closes the pause
    /// menu.
    /// </summary>
    public static event System.Action cancelManualAction;
    public static void CancelManualAction() => cancelManualAction?.Invoke();

    #endregion


}
