/*
 * Feeds mouse and keyboard input to the editor once its grid exists. Init, hooked to
 * ActionService.gridInitialized, centers the camera on the map, sets the zoom and hands
 * CameraMovement getters for the follow position and the zoom. Only after that are the move and
 * zoom keys read. A left press over no UI element starts a stroke, and drawing continues every
 * frame until release, sending world positions to Editor.ToggleValue when the ray hits the Map
 * layer.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class EditorInputs : MonoBehaviour
{
    public CameraMovement cameraMovement;
    public Editor editor;
    private Vector3 cameraFollowPosition;
    private float zoom = 11.25f;
    private bool canMove;
    private bool isDrawing;

    void Start()
    {
        ActionService.gridInitialized += Init;
    }

    private void OnDisable()
    {
        ActionService.gridInitialized -= Init;
    }

    void Update()
    {
        if (canMove)
        {
            HandleCameraMoveInput();
            HandleCameraZoomInput();
        }
        // This runs before the press check, so the press frame draws only once, flagged as the
        // initial click the bucket needs.
        if (isDrawing) ExecuteDraw();

        if (Input.GetMouseButtonDown(0) && !EventSystem.current.IsPointerOverGameObject())
        {
            ExecuteDraw(true);
            isDrawing = true;
        }
        if (Input.GetMouseButtonUp(0))
        {
            isDrawing = false;
        }
    }

    private void ExecuteDraw(bool initialClick = false)
    {
        // A zero direction makes this a point test under the cursor.
        RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);

        if (hit.collider != null)
        {
            if (hit.collider.gameObject.layer == LayerMask.NameToLayer("Map"))
            {
                editor.ToggleValue(Utils.GetMouseWorldPositionWithZ(Input.mousePosition, Camera.main), initialClick);
            }
        }
    }

    void Init()
    {
        Camera cam = Camera.main;
        Vector3 camPos = new Vector3(Editor.mapCenter.x, Editor.mapCenter.y, cam.transform.position.z);
        // Frames the grid height: 117 rows at 0.2 give 117 × 0.2 × 0.75 = 17.55.
        SetZoom(Editor.grid.height * Editor.grid.cellSize * 0.75f);
        cam.transform.position = camPos;
        cameraFollowPosition = camPos;

        cameraMovement.Setup(() => cameraFollowPosition, () => zoom);
        canMove = true;
    }

    private void HandleCameraMoveInput()
    {
        float cameraMoveSpeed = 20f;

        if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow))
        {
            cameraFollowPosition.y += cameraMoveSpeed * Time.unscaledDeltaTime;
        }
        if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
        {
            cameraFollowPosition.x -= cameraMoveSpeed * Time.unscaledDeltaTime;
        }
        if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow))
        {
            cameraFollowPosition.y -= cameraMoveSpeed * Time.unscaledDeltaTime;
        }
        if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow))
        {
            cameraFollowPosition.x += cameraMoveSpeed * Time.unscaledDeltaTime;
        }

        // Keeps the follow point inside the map's bounds on both axes.
        cameraFollowPosition.x = Mathf.Clamp(cameraFollowPosition.x, Editor.mapCenter.x - (Editor.grid.width * Editor.grid.cellSize) / 2, Editor.mapCenter.x + (Editor.grid.width * Editor.grid.cellSize) / 2);
        cameraFollowPosition.y = Mathf.Clamp(cameraFollowPosition.y, Editor.mapCenter.y - (Editor.grid.height * Editor.grid.cellSize) / 2, Editor.mapCenter.y + (Editor.grid.height * Editor.grid.cellSize) / 2);
    }

    private void HandleCameraZoomInput()
    {
        float zoomAmount = 4;

        if (Input.mouseScrollDelta.y > 0 || Input.GetKeyDown(KeyCode.KeypadPlus))
        {
            // Each scroll frame changes the zoom by 160 × delta time, about 2.7 at 60 fps; the
            // clamp below keeps it between 3 and 35.
            zoom -= zoomAmount * Time.unscaledDeltaTime * 40;
        }
        else if (Input.mouseScrollDelta.y < 0 || Input.GetKeyDown(KeyCode.KeypadMinus))
        {
            zoom += zoomAmount * Time.unscaledDeltaTime * 40;
        }

        zoom = Mathf.Clamp(zoom, 3, 35);
    }

    private void SetZoom(float zoomAmount)
    {
        zoom = zoomAmount;
    }
}
