/*
 * Runs the pre-game flow with time paused: first a spawning phase, then a settings phase whose
 * sliders write into the static Settings, and finally unpausing into the active game. Awake seeds
 * defaults from the selected map (or a built-in one) and wires the buttons. Update keeps the
 * kingdom and empire sliders bounding each other every frame. Restart and quit events fade out and
 * load scene 1 or 0.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class Setup : MonoBehaviour
{
    // Canvas position parts
    [SerializeField] private GameObject statsCanvas;
    [SerializeField] private GameObject spawnCanvas;
    [SerializeField] private GameObject setupCanvas;
    [SerializeField] private GameObject helpCanvas;
    [SerializeField] private GameObject fadeCanvas;

    // Spawn Parts
    [Header("Manual Spawn Canvas")]
    [SerializeField] private Button spawnButton;
    [SerializeField] private Button spawnDoneBtn;
    // Button colors
    [SerializeField] private Color spawnOnColor;
    [SerializeField] private Color spawnOffColor;
    [SerializeField] private Texture2D spawnCursor;

    // Settings Parts
    [Header("GameStats Canvas")]
    [SerializeField] private Slider nationCount;
    [SerializeField] private Slider kingdomSize;
    [SerializeField] private Slider empireSize;
    [SerializeField] private TextMeshProUGUI thresholdText;
    [SerializeField] private TextMeshProUGUI nCountText;
    [SerializeField] private TextMeshProUGUI kSizeText;
    [SerializeField] private TextMeshProUGUI eSizeText;
    [SerializeField] private Button setupDoneBtn;
    [SerializeField] private Toggle allowRevoltsTgl, allowAlliancesTgl;

    /// <summary>
    /// Called when the script instance is being loaded.
    /// </summary>
    private void Awake()
    {
        // The game stays paused until SettingsReady restores the time scale to 1.
        Time.timeScale = 0.00f; // for SETUP

        Settings.numberOfNationsOnField = 100;
        Settings.NewGame();

        if (Settings.selectedMap == null)
        { // for debug play with no MapSelection
            // Without a chosen map, a built-in one is used with a land area of 17000, 100 nations
            // at most, and thresholds of 14 and 40.
            Settings.selectedMap = new GameMap();
            Settings.selectedMap.landArea = 17000;
            Settings.selectedMap.maxNations = 100;

            Settings.selectedMap.defaultKingdomThreshold = 14;
            Settings.selectedMap.defaultEmpireThreshold = 40;
        }
        spawnCanvas.SetActive(true);
        helpCanvas.SetActive(true);
        statsCanvas.SetActive(false);
        setupCanvas.SetActive(false);

        // Called before the click listener is added, so the button starts with the off label and
        // colour and the cursor is reset.
        SetSpawning(false);
        spawnButton.onClick.AddListener(ToggleSpawn);
        spawnDoneBtn.onClick.AddListener(SpawningReady);

        this.thresholdText.text = string.Format(
                "Map land area is {0}.\nLand needed for Kingdom status",
                Settings.selectedMap.landArea
            );

        this.nationCount.minValue = 2;
        this.nationCount.maxValue = Settings.selectedMap.maxNations;
        this.nationCount.value = Settings.numberOfNationsOnField;

        // Taken from the map first, so last session's thresholds do not clamp the sliders below.
        Settings.kingdomThreshold = Settings.selectedMap.defaultKingdomThreshold;
        Settings.empireThreshold = Settings.selectedMap.defaultEmpireThreshold;

        this.kingdomSize.minValue = 0;
        // Each slider bounds the other: the kingdom size can't exceed the empire threshold, and
        // the empire size can't go below the kingdom threshold.
        this.kingdomSize.maxValue = Settings.empireThreshold;
        this.kingdomSize.value = Settings.selectedMap.defaultKingdomThreshold;

        this.empireSize.minValue = Settings.kingdomThreshold;
        // Thresholds are shown multiplied by 50, so flooring landArea/50 caps the displayed empire
        // size near the land area. Example: 17000 gives a maximum of 340, shown as 17000.
        this.empireSize.maxValue = Mathf.FloorToInt(Settings.selectedMap.landArea / 50f);
        this.empireSize.value = Settings.selectedMap.defaultEmpireThreshold;

        // Each listener is added before isOn is set, so a switch to on reaches Settings through
        // it.
        this.allowRevoltsTgl.onValueChanged.AddListener(ToggleRevolts);
        this.allowRevoltsTgl.isOn = true;
        this.allowAlliancesTgl.onValueChanged.AddListener(ToggleAlliances);
        this.allowAlliancesTgl.isOn = true;

        this.setupDoneBtn.onClick.AddListener(SettingsReady);
    }

    private void ToggleRevolts(bool use)
    {
        Settings.allowRevolts = use;
    }
    private void ToggleAlliances(bool use)
    {
        Settings.allowAlliances = use;
    }

    /// <summary>
    /// Start is called before the first frame update
    /// </summary>
    private void Start()
    {
        ActionService.restartSession += RestartSession;
        ActionService.quitSession += QuitSession;
        // Activated here so the fade animator exists when FadeToScene triggers it.
        this.fadeCanvas.SetActive(true);
    }

    private void OnDisable()
    {
        // Removed here so that a disabled or destroyed Setup no longer receives restart and quit
        // events.
        ActionService.restartSession -= RestartSession;
        ActionService.quitSession -= QuitSession;
    }

    private void RestartSession()
    {
        StartCoroutine(FadeToScene(1));
    }

    private void QuitSession()
    {
        StartCoroutine(FadeToScene(0));
    }

    System.Collections.IEnumerator FadeToScene(int sceneId)
    {
        // Stop Spawn if on
        SetSpawning(false);

        this.fadeCanvas.GetComponentInChildren<Animator>().SetTrigger("FadeOut");
        // Real-time wait, because timeScale may still be 0 and a scaled wait would never end.
        yield return new WaitForSecondsRealtime(1);
        // Reset before the load, so the next scene does not start paused.
        Time.timeScale = 1;
        SceneManager.LoadScene(sceneId);
    }

    private void ToggleSpawn()
    {
        SetSpawning(!Settings.isSpawningNation);
    }

    private void SetSpawning(bool state)
    {
        Settings.isSpawningNation = state;
        if (Settings.isSpawningNation)
        { // Start Spawning
            Cursor.SetCursor(this.spawnCursor, new Vector2(8, 23), CursorMode.Auto);
            this.spawnButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = "Stop Spawning";
            this.spawnButton.GetComponent<Image>().color = this.spawnOffColor;
            ActionService.ClickNation(null);
        }
        else
        { // Stop Spawning
            this.spawnButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = "Spawn Nations";
            this.spawnButton.GetComponent<Image>().color = this.spawnOnColor;
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }
    }

    private void Update()
    {
        // The nation count can't be set below the number of nations already active, and never
        // below 2.
        this.nationCount.minValue = Mathf.Max(Wars.activeNations.Count, 2);
        Settings.numberOfNationsOnField = (int)this.nationCount.value;
        // Bounds are refreshed from last frame's thresholds before the new slider values are read,
        // so each slider limits the other from one frame to the next.
        this.kingdomSize.maxValue = Settings.empireThreshold;
        this.empireSize.minValue = Settings.kingdomThreshold;
        Settings.kingdomThreshold = (int)this.kingdomSize.value;
        Settings.empireThreshold = (int)this.empireSize.value;
        this.nCountText.text = Settings.numberOfNationsOnField.ToString();
        this.kSizeText.text = (Settings.kingdomThreshold * 50).ToString();
        this.eSizeText.text = (Settings.empireThreshold * 50).ToString();
    }

    /// <summary>
    /// Nations spawned, it's time for Setup.
    /// </summary>
    private void SpawningReady()
    {
        SetSpawning(false);
        // Snaps the count to its minimum, which is the number of nations already spawned (at least
        // 2).
        this.nationCount.value = this.nationCount.minValue;
        Settings.gameState = Settings.GameState.Planning;
        // Listeners are removed, so the spawn buttons stop acting once spawning ends.
        this.spawnButton.onClick.RemoveAllListeners();
        this.spawnDoneBtn.onClick.RemoveAllListeners();
        this.spawnCanvas.SetActive(false);
        this.setupCanvas.SetActive(true);
    }

    /// <summary>
    /// Settings Set, let's go.
    /// </summary>
    private void SettingsReady()
    {
        Time.timeScale = 1;
        Settings.gameState = Settings.GameState.Active;
        this.setupDoneBtn.onClick.RemoveAllListeners();
        this.helpCanvas.SetActive(false);
        this.setupCanvas.SetActive(false);
        this.statsCanvas.SetActive(true);
    }
}
