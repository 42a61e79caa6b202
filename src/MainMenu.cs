/*
 * Builds the main menu's map carousel. On non-WebGL builds, PNG files from the custom map folder
 * are loaded into Settings.customMaps. Each custom map becomes a GameMap inserted at the front of
 * the serialized list, and every map then gets a land-area count and an Image under the list
 * container. Custom entries also get delete and edit buttons whose handlers keep maps,
 * Settings.customMaps and the swipe menu aligned. Scene changes go through a one-second fade, and
 * index -1 quits instead.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour {

    [SerializeField] private List<GameMap> maps = null;

    [SerializeField] private Transform listContainer = null;
    [SerializeField] private TextMeshProUGUI mapTitle = null;
    [SerializeField] private TextMeshProUGUI mapInfo = null;
    [SerializeField] private TextMeshProUGUI versionNumber = null;

    [SerializeField] private Button quitButton = null;
    [SerializeField] private GameObject fadeCanvas = null;
    [SerializeField] private SwipeMenu swipeMenu = null;
    [SerializeField] private GameObject deleteButtonPrefab = null;
    [SerializeField] private GameObject editButtonPrefab = null;

    [SerializeField] private TooltipTrigger infoTooltip;
    [SerializeField] private TooltipTrigger warningTooltip;

    /// <summary>
    /// Filled only by LoadCustomMaps and never shortened, so an entry's original index keeps
    /// pointing at its file. On WebGL it stays empty, and the handlers skip reading it there.
    /// </summary>
    private List<string> mapPaths = new List<string>();

    public void StartGame() {
        StartCoroutine(FadeToScene(1));
    }

    public void CreateMap() {
        // Clearing both values opens scene 2 with no map and no file path, the same scene the edit
        // buttons open with these values set.
        Settings.mapToEdit = null;
        Settings.wipMapPath = "";
        StartCoroutine(FadeToScene(2));
    }

    public void QuitGame() {
        StartCoroutine(FadeToScene(-1));
    }

    private IEnumerator FadeToScene(int index) {
        fadeCanvas.GetComponentInChildren<Animator>().SetTrigger("FadeOut");
        // Waits in real time, so the fade-out delay holds even if the time scale is zero.
        yield return new WaitForSecondsRealtime(1);
        if (index < 0) {
            Application.Quit();
        } else {
            SceneManager.LoadScene(index);
        }
    }

    private void LoadCustomMaps() {
        // With no folder, Settings.customMaps is left as it was.
        if (!Directory.Exists(Settings.customMapFolder)) {
            return;
        }

        string[] files = Directory.GetFiles(Settings.customMapFolder, "*.png");
        // Replaced on every menu load, so returning to the menu does not duplicate custom maps.
        Settings.customMaps = new List<Texture2D>();

        for (int i = 0; i < files.Length; i++) {
            byte[] bytes = File.ReadAllBytes(files[i]);
            // A 1x1 placeholder; LoadImage resizes it to the PNG's own dimensions.
            Texture2D tex = new Texture2D(1, 1);
            tex.LoadImage(bytes);
            // Images over 60000 pixels are skipped and the warning is shown. For example, 300x200
            // is accepted and 300x201 is not.
            if (tex.width * tex.height > 60000) {
                warningTooltip.gameObject.SetActive(true);
            } else {
                tex.filterMode = FilterMode.Point;
                Settings.customMaps.Add(tex);
                // Kept in step with customMaps, so delete and edit reach the file of their own entry.
                mapPaths.Add(files[i]);
            }
        }
    }

    // Start is called before the first frame update
    private void Start() {
        warningTooltip.gameObject.SetActive(false);

        // WebGL hides the quit button and never reads the disk.
        if (Application.platform == RuntimePlatform.WebGLPlayer) {
            quitButton.gameObject.SetActive(false);
            infoTooltip.content = "Custom maps will vanish if page is reset. Download game to save and share custom maps";
        } else {
            infoTooltip.content = "You can find your custom maps in " + Settings.customMapFolder;
            LoadCustomMaps();
        }

        if (!Application.isEditor) {
            Application.targetFrameRate = 60;
        }

        for (int i = 0; i < Settings.customMaps.Count; i++) {
            Texture2D map = Settings.customMaps[i];
            GameMap gameMap = new GameMap();
            gameMap.name = "Custom Map";
            gameMap.maxNations = 75;
            gameMap.defaultKingdomThreshold = 14;
            gameMap.defaultEmpireThreshold = 32;
            Sprite sprite = Sprite.Create(map, new Rect(0, 0, map.width, map.height), new Vector2(.5f, .5f), 100f);
            gameMap.sprite = sprite;

            // Inserting at 0..n-1 puts custom maps before the built-in ones, so maps[i] matches
            // Settings.customMaps[i] for every i below its count. The i < Count test further down
            // relies on this.
            maps.Insert(i, gameMap);
        }

        versionNumber.text = "DEMO (v" + Application.version + ")";

        fadeCanvas.SetActive(true);

        for (int i = 0; i < maps.Count; i++) {
            int landArea = 0;
            for (int x = 0; x < maps[i].sprite.texture.width; x++) {
                for (int y = 0; y < maps[i].sprite.texture.height; y++) {
                    // Land area is the count of pixels with grayscale below 0.2, so dark pixels
                    // count as land.
                    if (maps[i].sprite.texture.GetPixel(x, y).grayscale < 0.2f) {
                        landArea++;
                    }
                }
            }
            maps[i].landArea = landArea;


            GameObject obj = new GameObject("Map", new System.Type[] { typeof(Image) });
            obj.transform.SetParent(listContainer);
            obj.transform.localScale = Vector3.one * .5f;
            obj.GetComponent<UnityEngine.UI.Image>().sprite = maps[i].sprite;
            obj.GetComponent<UnityEngine.UI.Image>().preserveAspect = true;
            obj.GetComponent<RectTransform>().sizeDelta = new Vector2(400, 300);

            // Replaces the 75 set above with a cap based on size. More than 15000 land pixels
            // gives 100, more than 10000 gives 75, and anything else gives 50; for example, 12000
            // gives 75.
            if (i < Settings.customMaps.Count) {
                if (maps[i].landArea > 15000) {
                    maps[i].maxNations = 100;
                } else if (maps[i].landArea > 10000) {
                    maps[i].maxNations = 75;
                } else {
                    maps[i].maxNations = 50;
                }

                // Copied so each lambda keeps its own load-time index rather than the shared loop
                // variable.
                int index = i;
                Texture2D customMap = Settings.customMaps[index];
                GameObject deleteButton = Instantiate(deleteButtonPrefab, obj.transform, false);
                deleteButton.GetComponent<Button>().onClick.AddListener(() => {
                    // Removes listeners first so a second click cannot run the deletion twice.
                    deleteButton.GetComponent<Button>().onClick.RemoveAllListeners();

                    SoundManager.Instance.PlayButtonClick();

                    // Looked up at click time, because earlier deletions shift positions in maps
                    // and Settings.customMaps. Both lists share indices for custom entries, so one
                    // index serves both.
                    int currentIndex = Settings.customMaps.IndexOf(customMap);
                    maps.RemoveAt(currentIndex);
                    swipeMenu.RemovePosition();
                    Destroy(deleteButton.transform.parent.gameObject);

                    Settings.customMaps.RemoveAt(currentIndex);
                    if (Application.platform != RuntimePlatform.WebGLPlayer) {
                        // Uses the load-time index because mapPaths is never shortened.
                        RemoveMapFile(index);
                    }
                });

                GameObject editButton = Instantiate(editButtonPrefab, obj.transform, false);
                editButton.GetComponent<RectTransform>().anchoredPosition = new Vector3(-60, 0);
                editButton.GetComponent<Button>().onClick.AddListener(() => {
                    editButton.GetComponent<Button>().onClick.RemoveAllListeners();

                    SoundManager.Instance.PlayButtonClick();

                    Settings.mapToEdit = customMap;
                    if (Application.platform != RuntimePlatform.WebGLPlayer) {
                        Settings.wipMapPath = mapPaths[index];
                    }

                    StartCoroutine(FadeToScene(2));
                });
            }

        }
        // Called only after every carousel entry exists.
        ActionService.MenuMapsInitialized();
    }

    private void RemoveMapFile(int index) {
        File.Delete(mapPaths[index]);
    }

    public void SelectionChanged(int index, bool playSound = true) {
        if (playSound) {
            SoundManager.Instance.PlaySmallButtonClick();
        }

        // The index matches the order of maps, which is also the order of the carousel entries,
        // because deletions remove from both.
        Settings.selectedMap = maps[index];
        mapTitle.text = maps[index].name;
        mapInfo.text = "Land Area: " + maps[index].landArea;
    }
}
