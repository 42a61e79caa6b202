/*
 * Turns keyboard and mouse input into camera movement, map clicks and pause-menu actions. Update
 * runs each frame. Escape or P first cancels any manual action and then toggles the menu. While
 * the menu is closed, Update handles Space for pausing, pans and zooms the camera, and raycasts
 * mouse clicks onto the map, raising ActionService events based on Settings.gameState. The camera
 * is driven indirectly: this class only updates cameraFollowPosition and zoom, and CameraMovement
 * reads them through delegates passed in Init. That wiring waits until gridInitialized fires,
 * because the map bounds come from Map.grid.
 */
using UnityEngine;
using UnityEngine.UI;

public class InputManager : MonoBehaviour
{

    [Header("Camera")]
    public CameraMovement cameraFollow;
    /// <summary>
    /// Camera zoom value handed to CameraMovement through a delegate; HandleCameraZoomInput keeps
    /// it within 3 to 35.
    /// </summary>
    private float zoom = 11.25f;
    private Vector3 cameraFollowPosition;

    [Header("NationView")]
    public static bool inputtingText;
    public static bool isManualAttacking;

    [Header("Normal Pause")]
    public GameObject pauseIcon;
    public GameObject playIcon;

    [Header("Main Menu")]
    public GameObject menu;
    public Button resume;
    public Button restart;
    public GameObject restartConfirmButtons;
    public Button restartNo;
    public Button quit;
    public GameObject quitConfirmButtons;
    public Button quitNo;

    public Toggle muteTgl;

    /// <summary>
    /// True while the pause menu is open; it blocks every input in Update except Escape and P.
    /// </summary>
    bool menuPause;


    void Start()
    {

        ActionService.gridInitialized += Init;
        ActionService.focusNation += FocusNation;
        ActionService.textPopupClicked += FocusNation;
        ActionService.pauseGame += GamePaused;

        muteTgl.isOn = Settings.muteOn;

        // Keeps Settings.muteOn in sync with the toggle, which was set from the saved value on the
        // line above.
        muteTgl.onValueChanged.AddListener(delegate (bool isOn)
        {
            Settings.muteOn = isOn;
        });

        restartConfirmButtons.SetActive(false);
        quitConfirmButtons.SetActive(false);

        menu.SetActive(false);
    }

    private void OnDisable()
    {
        ActionService.gridInitialized -= Init;
        ActionService.focusNation -= FocusNation;
        ActionService.textPopupClicked -= FocusNation;
        ActionService.pauseGame -= GamePaused;
    }

    void Update()
    {
        // Escape always works, but P is skipped while typing so that text containing a P does not
        // open the menu.
        if (Input.GetKeyDown(KeyCode.Escape) || (!inputtingText && Input.GetKeyDown(KeyCode.P)))
        {
            ActionService.CancelManualAction();

            if (menu.activeInHierarchy)
                OnResume();
            else
                OpenMenu();
        }

        if (!menuPause)
        {

            if (Settings.gameState == Settings.GameState.Active && !inputtingText && Input.GetKeyDown(KeyCode.Space))
                ActionService.PauseGame(!Settings.gamePaused);


            if (!inputtingText)
                HandleCameraMoveInput();

            // IsPointerOverGameObject stops scrolling over a UI panel from also zooming the map.
            if (!UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
                HandleCameraZoomInput();


            if (Input.GetMouseButtonDown(0) && !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
            {
                //Raycast to check what we click
                RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);

                // hit something, and it is the Map
                if (hit.collider != null && hit.collider.gameObject.layer == LayerMask.NameToLayer("Map"))
                {
                    // get landtile at mouse position
                    LandTile tile = Map.grid.GetValue(Utils.GetMouseWorldPositionWithZ(Input.mousePosition, Camera.main));


                    // Map clicks do nothing in the Planning state; only clicks that miss the map
                    // still clear the selection there.
                    if (Settings.gameState == Settings.GameState.Active)
                    {
                        /* Game active */
                        if (tile.land && tile.nation != null)
                            ActionService.ClickNation(tile.nation);
                        else
                            ActionService.ClickNation(null);

                    }
                    else if (Settings.gameState == Settings.GameState.ManualSpawning)
                    {
                        /* player is waiting to spawn nations */
                        if (Settings.isSpawningNation && tile.land && tile.nation == null)
                            ActionService.SpawnManualNation(tile.x, tile.y);

                        else if (!Settings.isSpawningNation && tile.land && tile.nation != null)
                            ActionService.ClickNation(tile.nation);
                        else if (!Settings.isSpawningNation)
                            ActionService.ClickNation(null);

                    }

                }
                else
                {
                    // Any click that misses the Map layer clears the selection, whatever the game
                    // state.
                    ActionService.ClickNation(null);
                }
            }
        }
    }

    /// <summary>
    /// Handler for gridInitialized; it centres the camera and wires CameraMovement, so the camera
    /// is not set up before the grid exists.
    /// </summary>
    private void Init()
    {
        Camera portCam = Camera.main;

        Vector3 mapCenter = new Vector3(Map.mapCenter.x, Map.mapCenter.y, portCam.transform.position.z);

        // Starting zoom is three quarters of the map height in world units. For example, height
        // 100 with cellSize 1 gives 75, which the 3 to 35 clamp cuts to 35 the first time
        // HandleCameraZoomInput runs.
        SetZoom(Map.grid.height * Map.grid.cellSize * .75f);
        portCam.transform.position = mapCenter;

        cameraFollowPosition = mapCenter;

        // Passes closures rather than values, so whenever CameraMovement calls them it gets the
        // current follow position and zoom.
        cameraFollow.Setup(() => cameraFollowPosition, () => zoom);
    }

    /// <summary>
    /// Uses unscaledDeltaTime so the camera still pans at 20 units per second while Time.timeScale
    /// is 0 during a pause.
    /// </summary>
    private void HandleCameraMoveInput()
    {
        float moveAmount = 20f;

        if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow))
            cameraFollowPosition.y += moveAmount * Time.unscaledDeltaTime;

        if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
            cameraFollowPosition.x -= moveAmount * Time.unscaledDeltaTime;

        if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow))
            cameraFollowPosition.y -= moveAmount * Time.unscaledDeltaTime;

        if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow))
            cameraFollowPosition.x += moveAmount * Time.unscaledDeltaTime;

        // Keeps the follow point within half the map's width and height of its centre. With width
        // 100 and cellSize 1, x stays within mapCenter.x ± 50.
        cameraFollowPosition.x = Mathf.Clamp(cameraFollowPosition.x, Map.mapCenter.x - (Map.grid.width * Map.grid.cellSize / 2), Map.mapCenter.x + (Map.grid.width * Map.grid.cellSize / 2));
        cameraFollowPosition.y = Mathf.Clamp(cameraFollowPosition.y, Map.mapCenter.y - (Map.grid.height * Map.grid.cellSize / 2), Map.mapCenter.y + (Map.grid.height * Map.grid.cellSize / 2));
    }

    private void HandleCameraZoomInput()
    {
        float zoomAmount = 4f;
        // Positive scroll lowers zoom, which zooms in. Each step is 160 times the frame time,
        // about 2.7 at 60 fps. The keypad keys use GetKeyDown, so they give one step per press.
        if (Input.mouseScrollDelta.y > 0f || Input.GetKeyDown(KeyCode.KeypadPlus))
            zoom -= zoomAmount * Time.unscaledDeltaTime * 40f;
        else if (Input.mouseScrollDelta.y < 0f || Input.GetKeyDown(KeyCode.KeypadMinus))
            zoom += zoomAmount * Time.unscaledDeltaTime * 40f;

        zoom = Mathf.Clamp(zoom, 3f, 35f);
    }

    private void SetZoom(float zoomAmount)
    {
        zoom = zoomAmount;
    }

    /// <summary>
    /// Shared by focusNation and textPopupClicked. A null nation is ignored, and only x and y move,
    /// so the camera's z stays the same.
    /// </summary>
    private void FocusNation(Nation nation)
    {
        if (nation == null)
            return;

        Vector3 pos = Map.grid.GetWorldPosition(nation.capital, false);
        cameraFollowPosition.x = pos.x;
        cameraFollowPosition.y = pos.y;
    }

    public void GamePaused(bool state)
    {
        if (state)
        {
            Pause();
        }
        else
        {
            Resume();
        }
    }

    /// <summary>
    /// Settings.gamePaused records the player's pause separately from the menu, which also sets
    /// timeScale to 0 but leaves this flag alone.
    /// </summary>
    private void Pause()
    {
        pauseIcon.SetActive(true);
        Time.timeScale = 0;
        Settings.gamePaused = true;
    }

    private void Resume()
    {
        pauseIcon.SetActive(false);
        Time.timeScale = Settings.gameSpeed;
        Settings.gamePaused = false;
    }

    public void ToggleMute(bool isOn)
    {
        Settings.muteOn = isOn;
    }





    /// <summary>
    /// Freezes time but leaves Settings.gamePaused unchanged, so OnResume can tell whether the
    /// player had paused before opening the menu.
    /// </summary>
    public void OpenMenu()
    {
        Time.timeScale = 0;
        menuPause = true;

        menu.SetActive(true);
        resume.Select();
    }

    public void OnResume()
    {
        // Time stays frozen if the player had paused or if the session is not Active (spawning or
        // planning); otherwise it returns to the chosen game speed.
        Time.timeScale = (Settings.gamePaused || Settings.gameState != Settings.GameState.Active) ? 0 : Settings.gameSpeed;
        menuPause = false;

        // Resets both confirmation prompts so the menu opens with its plain Restart and Quit
        // buttons next time.
        restartConfirmButtons.SetActive(false);
        restart.gameObject.SetActive(true);
        quitConfirmButtons.SetActive(false);
        quit.gameObject.SetActive(true);

        menu.SetActive(false);
    }

    /// <summary>
    /// Replaces Restart with its confirmation buttons and selects No by default, so a stray key
    /// press does not restart the session.
    /// </summary>
    public void OnRestart()
    {
        restartConfirmButtons.SetActive(true);
        restartNo.Select();
        restart.gameObject.SetActive(false);
    }

    public void OnQuit()
    {
        quitConfirmButtons.SetActive(true);
        quitNo.Select();
        quit.gameObject.SetActive(false);
    }

    public void OnQuitConfirm()
    {
        ActionService.QuitSession();
    }

    public void OnRestartConfirm()
    {
        ActionService.RestartSession();
    }

    public void OnQuitNo()
    {
        quitConfirmButtons.SetActive(false);
        quit.gameObject.SetActive(true);
        quit.Select();
    }

    public void OnRestartNo()
    {
        restartConfirmButtons.SetActive(false);
        restart.gameObject.SetActive(true);
        restart.Select();
    }
}
