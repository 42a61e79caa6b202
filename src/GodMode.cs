/*
 * Provides god-mode tools that force attacks, peace, alliances, alliance breaks and revolts on
 * nations. Three toggles set mode flags and swap the cursor. NationView passes each nation click
 * through CheckCurrentAction, which either performs the pending action between the selected and
 * the clicked nation or records the clicked one as the new selection. Update enables only the
 * tools that suit that selection, and the break-alliance and revolt buttons act on it directly.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class GodMode : MonoBehaviour
{
    [SerializeField] RectTransform godModeBar = default;
    [SerializeField] Toggle godModeBtn = default;
    [SerializeField] Toggle manualAttackTgl = default;
    [SerializeField] Toggle manualPeaceTgl = default;
    [SerializeField] Toggle manualAllyTgl = default;
    [SerializeField] Button manualBreakAllyBtn = default;
    [SerializeField] Button manualRevoltBtn = default;
    [SerializeField] Texture2D attackCursor = default;
    [SerializeField] Texture2D peaceCursor = default;
    [SerializeField] Texture2D allyCursor = default;

    public bool isManualAttacking;
    public bool isManualPeacing;
    public bool isManualAllying;
    Nation selectedNation;
    void Start()
    {
        // Collapses the bar and hides this object; NationView activates it again when a nation is
        // selected.
        ShowGodMode(false);
        gameObject.SetActive(false);
        godModeBtn.onValueChanged.AddListener(ShowGodMode);
        manualAttackTgl.onValueChanged.AddListener(ManualAttack);
        manualPeaceTgl.onValueChanged.AddListener(ManualPeace);
        manualAllyTgl.onValueChanged.AddListener(ManualAlly);
        manualBreakAllyBtn.onClick.AddListener(ManualBreakAlly);
        manualRevoltBtn.onClick.AddListener(ManualRevolt);
        ActionService.cancelManualAction += CancelManualAction;
    }

    

    /// <summary>
    /// Returns true when a manual action uses up the click, which tells the caller to keep the
    /// current selection. False lets the caller take clicked as the new selection.
    /// </summary>
    public bool CheckCurrentAction(Nation selected, Nation clicked)
    {
        if(selected != null && selected.destroyed)
        {
            CancelManualAction();
            selectedNation = clicked;
            return false;
        }
        if(selected == clicked) return false;
        if(isManualAttacking)
        {
            // Turning the toggle off runs ManualAttack(false) through its listener, which clears
            // the flag and restores the cursor, so the attack happens once per activation.
            manualAttackTgl.isOn = false;
            ActionService.ManualAttack(selected, clicked);
            return true;
        }
        if(isManualPeacing)
        {
            manualPeaceTgl.isOn = false;
            ActionService.ManualPeace(selected, clicked);
            return true;
        }
        if(isManualAllying)
        {
            ActionService.ManualAlly(selected, clicked);
            // Ally mode stays on while the selected nation still has no alliance after the
            // request, and ends once it has one.
            manualAllyTgl.isOn = selected.alliance == null;
            return true;
        }

        selectedNation = clicked;
        return false;
    }   

    void CancelManualAction()
    {
        manualAttackTgl.isOn = manualPeaceTgl.isOn = manualAllyTgl.isOn = false;
    }

    void ShowGodMode(bool on)
    {
        if(on)
        {
            // Expanded layout: the bar moves right and grows from 58 to 118 in height.
            godModeBar.anchoredPosition = new Vector2(250f, -12f);
            godModeBar.sizeDelta = new Vector2(180f, 118f);
        }
        else 
        {
            godModeBar.anchoredPosition = new Vector2(130f, -12f);
            godModeBar.sizeDelta = new Vector2(180f, 58f);
        }
    }

    void ManualAttack(bool on)
    {
        isManualAttacking = on;
        // The hotspot 16,16 is the click point, measured from the texture's top-left corner;
        // passing null restores the default cursor.
        if(on) Cursor.SetCursor(attackCursor, new Vector2(16f, 16f), CursorMode.Auto);
        else Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
    }
    void ManualPeace(bool on)
    {
        isManualPeacing = on;
        if(on) Cursor.SetCursor(peaceCursor, new Vector2(16f, 16f), CursorMode.Auto);
        else Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
    }
    void ManualAlly(bool on)
    {
        isManualAllying = on;
        if(on) Cursor.SetCursor(allyCursor, new Vector2(16f, 16f), CursorMode.Auto);
        else Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
    }
    void ManualRevolt()
    {
        ActionService.ManualRevolt(selectedNation);
    }
    void ManualBreakAlly()
    {
        ActionService.ManualBreakAlly(selectedNation);
    }

    void Update()
    {
        if(selectedNation != null)
        {
            // A destroyed nation gets no tools. Peace needs at least one war, ally needs no
            // current alliance, break needs one, and revolt needs at least one city.
            manualAttackTgl.interactable = !selectedNation.destroyed;
            manualPeaceTgl.interactable = !selectedNation.destroyed && selectedNation.wars.Count > 0;
            manualAllyTgl.interactable = !selectedNation.destroyed && selectedNation.alliance == null;
            manualBreakAllyBtn.interactable = !selectedNation.destroyed && selectedNation.alliance != null;
            manualRevoltBtn.interactable = !selectedNation.destroyed && selectedNation.cities.Count > 0;
        }
    }
}
