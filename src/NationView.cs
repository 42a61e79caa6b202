/*
 * Shows the info panel for the selected nation and keeps it current. Three ActionService events
 * deliver the selection, and all of them go to UpdateSelectedNation. That method first lets
 * GodMode take the click, then moves the map highlight, marks live revolts and the ally, and
 * rebuilds the annexed-nations list and the small crowns. Update rewrites the panel text each
 * frame from the nation's live fields and rebuilds the list when new annexations appear. The panel
 * also handles renaming, with InputManager.inputtingText flagging typing, and buttons that focus
 * related nations.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class NationView : MonoBehaviour
{
    [Header("Nation Info")]
    [SerializeField] GameObject nationView = default;
    [SerializeField] TextMeshProUGUI nationName = default;
    [SerializeField] TextMeshProUGUI age = default;
    [SerializeField] Image revoltedFromCrown = default;
    [SerializeField] TextMeshProUGUI revoltedFrom = default;
    [SerializeField] Image destroyedByCrown = default;
    [SerializeField] TextMeshProUGUI destroyedBy = default;
    [SerializeField] Image allianceCrown = default;
    [SerializeField] TextMeshProUGUI alliance = default;
    [SerializeField] TextMeshProUGUI area = default;
    [SerializeField] TextMeshProUGUI maxArea = default;
    [SerializeField] TextMeshProUGUI wars = default;
    [SerializeField] TextMeshProUGUI revolts = default;
    [SerializeField] TextMeshProUGUI revoltChance = default;
    [Header("Crown Icon")]
    [SerializeField] Image skull = default;
    [SerializeField] Image crown = default;
    [SerializeField] Sprite[] crownList = default;
    [Header("Kingdom List")]
    [SerializeField] Transform kingdomListContent = default;
    [SerializeField] TextMeshProUGUI kingdomListHeader = default;
    [SerializeField] Button kingdomListButton = default;
    [SerializeField] GameObject rowPrefab = default;
    [Header("Nation Rename")]
    [SerializeField] GameObject inputParent = default;
    [SerializeField] Button renameButton = default;
    [SerializeField] Button okButton = default;
    [SerializeField] Button cancelButton = default;
    [SerializeField] TMP_InputField renameField = default;
    [Header("Externals")]
    [SerializeField] Transform nationHighlight = default;
    [SerializeField] GameObject revoltFocusPrefab = default;
    [SerializeField] GameObject allyFocusPrefab = default;
    [SerializeField] Transform focusGroup = default;
    
    [SerializeField] GodMode godMode = default;
    Nation selectedNation;
    bool showRevoltsInList;
    bool initialDestroyedState;
    /// <summary>
    /// Holds one row object per entry in the selected nation's destroyedKingdoms, including rows
    /// hidden by the revolt filter, so its count can be compared with that list.
    /// </summary>
    List<GameObject> kingdomRows;

    void Start() 
    {
        kingdomRows = new List<GameObject>();
        SetupButtons();
        // CancelRename puts the rename widgets in their idle state and clears the typing flag.
        // ToggleListRevolts flips the filter from false to true, so annexed revolts start visible.
        CancelRename();
        ToggleListRevolts();
        nationView.SetActive(false);
        nationHighlight.gameObject.SetActive(false);
        ActionService.textPopupClicked += UpdateSelectedNation;
        ActionService.clickNation += UpdateSelectedNation;
        ActionService.focusNation += UpdateSelectedNation;
    }

    void OnDisable() 
    {
        ActionService.textPopupClicked -= UpdateSelectedNation;
        ActionService.clickNation -= UpdateSelectedNation;
        ActionService.focusNation -= UpdateSelectedNation;
    }

    void SetupButtons() 
    {
        renameButton.onClick.AddListener(BeginRename);
        okButton.onClick.AddListener(DoRename);
        cancelButton.onClick.AddListener(CancelRename);
        nationName.transform.parent.GetComponent<Button>().onClick.AddListener(ClickName);
        revoltedFrom.transform.parent.GetComponent<Button>().onClick.AddListener(ClickOrigin);
        destroyedBy.transform.parent.GetComponent<Button>().onClick.AddListener(ClickAnnexer);
        alliance.transform.parent.GetComponent<Button>().onClick.AddListener(ClickAlliance);
        kingdomListButton.onClick.AddListener(ToggleListRevolts);
    }

    void UpdateSelectedNation(Nation nation) 
    {
        // When a god-mode action uses up this click, the method stops here and neither the
        // selection nor the panel changes.
        if(godMode.CheckCurrentAction(selectedNation, nation))  return;
        nationHighlight.gameObject.SetActive(false);
        // Old focus markers are cleared on every selection change, including deselection.
        foreach (Transform child in focusGroup)
            Destroy(child.gameObject);
        
        // A null nation deselects: the panel and the god-mode bar hide, and the typing flag is
        // cleared in case a rename was open.
        if(nation == null)
        {
            nationView.SetActive(false);
            godMode.gameObject.SetActive(false);
            selectedNation = null;
            InputManager.inputtingText = false;
            return;
        }
        
        nationHighlight.gameObject.SetActive(true);
        // Reselecting the same nation leaves an open rename untouched.
        if (selectedNation != nation)  
            CancelRename();
        selectedNation = nation;

        Color headerColor = selectedNation.color;
        // The header takes the nation's color at 80% opacity.
        headerColor.a = 0.8f;
        nationName.transform.parent.GetComponent<Image>().color = headerColor;
        UpdateKingdomList();
        UpdateSmallCrowns();
        // Update compares against this value to refresh the crowns if the nation is destroyed
        // while it is shown.
        initialDestroyedState = selectedNation.destroyed;

        nationView.SetActive(true);
        godMode.gameObject.SetActive(true);
        Vector3 worldPosition = Map.grid.GetWorldPosition(selectedNation.capital, true);
        nationHighlight.transform.position = worldPosition;

        foreach (var revoltedNation in selectedNation.revoltedNations)
        {
            // Only surviving revolts get a marker.
            if(revoltedNation.destroyed) continue;
            var focus = Instantiate(revoltFocusPrefab, focusGroup);
            focus.transform.position = Map.grid.GetWorldPosition(revoltedNation.capital, true);
        }
        if(selectedNation.alliance != null)
        {
            var focus = Instantiate(allyFocusPrefab, focusGroup);
            focus.transform.position = Map.grid.GetWorldPosition(selectedNation.alliance.capital, true);
        }
    }

    /// <summary>
    /// For each of origin, annexer and alliance, this shows a tier crown and widens the label's
    /// left inset from 30 to 60 to fit it. When the link is null it hides the crown instead.
    /// </summary>
    void UpdateSmallCrowns()
    {
        if(selectedNation.revoltedFrom != null) 
        {
            revoltedFromCrown.gameObject.SetActive(true);
            revoltedFrom.rectTransform.offsetMin = new Vector2(60, 0);
            // Tiers compare maxArea with the thresholds times 50. With empireThreshold 10 and
            // kingdomThreshold 4, a maxArea of 300 passes 200 but not 500 and gets crownList[1].
            if(selectedNation.revoltedFrom.maxArea >= Settings.empireThreshold * 50) 
                revoltedFromCrown.sprite = crownList[0];
            else if(selectedNation.revoltedFrom.maxArea >= Settings.kingdomThreshold * 50) 
                revoltedFromCrown.sprite = crownList[1];
            else revoltedFromCrown.sprite = crownList[2];
        }
        else 
        {
            revoltedFromCrown.gameObject.SetActive(false);
            revoltedFrom.rectTransform.offsetMin = new Vector2(30, 0);
        }
        if(selectedNation.destroyedBy != null) 
        {
            destroyedByCrown.gameObject.SetActive(true);
            destroyedBy.rectTransform.offsetMin = new Vector2(60, 0);
            if(selectedNation.destroyedBy.maxArea >= Settings.empireThreshold * 50) 
                destroyedByCrown.sprite = crownList[0];
            else if(selectedNation.destroyedBy.maxArea >= Settings.kingdomThreshold * 50) 
                destroyedByCrown.sprite = crownList[1];
            else destroyedByCrown.sprite = crownList[2];
        }
        else 
        {
            destroyedByCrown.gameObject.SetActive(false);
            destroyedBy.rectTransform.offsetMin = new Vector2(30, 0);
        }
        if(selectedNation.alliance != null) 
        {
            allianceCrown.gameObject.SetActive(true);
            alliance.rectTransform.offsetMin = new Vector2(60, 0);
            if(selectedNation.alliance.maxArea >= Settings.empireThreshold * 50) 
                allianceCrown.sprite = crownList[0];
            else if(selectedNation.alliance.maxArea >= Settings.kingdomThreshold * 50) 
                allianceCrown.sprite = crownList[1];
            else allianceCrown.sprite = crownList[2];
        }
        else 
        {
            allianceCrown.gameObject.SetActive(false);
            alliance.rectTransform.offsetMin = new Vector2(30, 0);
        }
    }

    void Update()
    {
        if(nationView.activeInHierarchy && selectedNation != null) 
        {
            nationName.text = selectedNation.name;
            if(selectedNation.maxArea >= Settings.empireThreshold * 50) crown.sprite = crownList[0];
            else if(selectedNation.maxArea >= Settings.kingdomThreshold * 50) crown.sprite = crownList[1];
            else crown.sprite = crownList[2];
            
            skull.enabled = selectedNation.destroyed;
            // initialDestroyedState is not reset here, so once the state has changed the crowns
            // are recomputed every frame.
            if(initialDestroyedState != selectedNation.destroyed) UpdateSmallCrowns();
            area.text = selectedNation.area.ToString();
            maxArea.text = "(" + selectedNation.maxArea.ToString() + ")";
            wars.text = selectedNation.totalWars.ToString();
            revolts.text = selectedNation.revoltedNations.Count.ToString();
            revoltChance.text = Mathf.Round(selectedNation.revoltPercent).ToString() + "%";
            revoltedFrom.text = selectedNation.revoltedFrom != null ? selectedNation.revoltedFrom.name : "-";
            destroyedBy.text = selectedNation.destroyedBy != null ? selectedNation.destroyedBy.name : "-";
            alliance.text = selectedNation.alliance != null ? selectedNation.alliance.name : "-";
            // For a startYear of 12.6, a nation still alive and an age of 40.3, this reads "13 -
            // present (40)"; a destroyed nation shows its floored endYear instead.
            age.text = Mathf.Round(selectedNation.startYear) + " - " + 
                (selectedNation.destroyed ? Mathf.FloorToInt(selectedNation.endYear).ToString() : "present") + " (" +
                    Mathf.FloorToInt(selectedNation.getAge()) + ")";

            // A list longer than the row count triggers a full rebuild; a shorter one does not.
            if(selectedNation.destroyedKingdoms.Count > kingdomRows.Count)
                UpdateKingdomList();
            // This is skipped while a name is being typed, so pressing F in the rename field does
            // not refocus.
            if(Input.GetKeyDown(KeyCode.F) && !InputManager.inputtingText)
                ActionService.FocusNation(selectedNation);
        }
    }

    void ToggleListRevolts() 
    {
        showRevoltsInList = !showRevoltsInList;

        if(showRevoltsInList) 
        {
            kingdomListButton.GetComponentInChildren<TextMeshProUGUI>().text = "Hide Annexed Revolts";
            foreach (GameObject row in kingdomRows)
                row.SetActive(true);
        }
        else 
        {
            kingdomListButton.GetComponentInChildren<TextMeshProUGUI>().text = "Show Annexed Revolts";
            // Revolt rows are tinted red with green at 0, so they hide. Rows whose color has green
            // of at least 0.5, such as the green origin row, stay visible.
            foreach (GameObject row in kingdomRows)
                if(row.GetComponent<Image>().color.g < 0.5f) row.SetActive(false);
        }
    }

    void UpdateKingdomList()
    {
        kingdomListHeader.text = "Annexed nations: " + selectedNation.destroyedKingdoms.Count.ToString();
        // Destroy takes effect at the end of the frame, but clearing the list at once lets the new
        // rows be counted from zero.
        foreach (GameObject row in kingdomRows)  Destroy(row);
        kingdomRows.Clear();

        foreach (Nation nation in selectedNation.destroyedKingdoms)
        {
            GameObject newRow = Instantiate(rowPrefab, kingdomListContent);

            // Revolts are tinted red and hidden when the filter is off. The origin check below
            // runs afterwards, so a nation that is both ends up green, though it may already be
            // hidden.
            if(selectedNation.revoltedNations.Contains(nation)) 
            {
                newRow.GetComponent<Image>().color = new Color(1f, 0f, 0f, 0.2f);
                if(!showRevoltsInList) newRow.SetActive(false);
            }
            if(nation == selectedNation.revoltedFrom) 
                newRow.GetComponent<Image>().color = new Color(0f, 1f, 0f, 0.2f);

            // The row's second child holds its crown image, and the same tier rule as the header
            // crown applies.
            var crown = newRow.transform.GetChild(1).GetComponent<Image>();
            if(nation.maxArea >= Settings.empireThreshold * 50) crown.sprite = crownList[0];
            else if(nation.maxArea >= Settings.kingdomThreshold * 50) crown.sprite = crownList[1];
            else crown.sprite = crownList[2];

            // Each iteration's nation is captured separately, so every row focuses its own nation.
            newRow.GetComponent<Button>().onClick.AddListener(delegate {
                SoundManager.Instance.PlaySmallButtonClick();
                ActionService.FocusNation(nation);
            });

            newRow.GetComponentInChildren<TextMeshProUGUI>().text = nation.name;
            kingdomRows.Add(newRow);
        }
        // The scroll area height is 25 per row, clamped to 25..115: 0 rows give 25, 3 give 75, and
        // 10 give 115.
        kingdomListContent.parent.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(230, Mathf.Clamp(kingdomRows.Count * 25, 25, 115));
    }

    public void ClickName() 
    {
        SoundManager.Instance.PlaySmallButtonClick();
        ActionService.FocusNation(selectedNation);
    }
    public void ClickAnnexer()
    { 
        // When there is no link, there is no sound and the focus does not change.
        if(selectedNation.destroyedBy == null) return;
        SoundManager.Instance.PlaySmallButtonClick();
        ActionService.FocusNation(selectedNation.destroyedBy);
    }
    public void ClickOrigin()
    {
        if(selectedNation.revoltedFrom == null) return;
        SoundManager.Instance.PlaySmallButtonClick();
        ActionService.FocusNation(selectedNation.revoltedFrom);
    }
    public void ClickAlliance()
    { 
        if(selectedNation.alliance == null) return;
        SoundManager.Instance.PlaySmallButtonClick();
        ActionService.FocusNation(selectedNation.alliance);
    }

    public void BeginRename()
    { 
        // Setting the typing flag stops the F shortcut in Update from firing while the name is
        // edited.
        InputManager.inputtingText = true;
        inputParent.SetActive(true);
        nationName.transform.parent.gameObject.SetActive(false);
        okButton.gameObject.SetActive(true);
        cancelButton.gameObject.SetActive(true);
        renameButton.gameObject.SetActive(false);
        renameField.text = selectedNation.name;
    }

    public void CancelRename()
    { 
        InputManager.inputtingText = false;
        inputParent.SetActive(false);
        nationName.transform.parent.gameObject.SetActive(true);
        okButton.gameObject.SetActive(false);
        cancelButton.gameObject.SetActive(false);
        renameButton.gameObject.SetActive(true);
    }

    public void DoRename()
    { 
        // The trimmed text is written back, so the field shows the text that will be used.
        renameField.text = renameField.text.Trim();
        // Whitespace-only input leaves the rename open. Otherwise the first letter is capitalized,
        // so " rome " becomes "Rome".
        if(renameField.text.Length > 0) 
        {
            selectedNation.name = char.ToUpper(renameField.text[0]) + renameField.text.Substring(1);
            CancelRename();
        }
    }
}
