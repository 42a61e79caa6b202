/*
 * Runs the map editor scene: the user picks a size or loads Settings.mapToEdit, then paints an
 * integer grid where 0 is water, 1 is land and 2 is a crossing. Input arrives from EditorInputs
 * through ToggleValue. Brush strokes and bucket fills write to the static grid and set
 * updateNeeded, and LateUpdate then rebuilds the whole texture at most once per frame. Creating
 * the grid also builds the quad mesh, the collider and the border and calls
 * ActionService.GridInitialized. SaveMap checks the land count, stores the texture in memory on
 * WebGL or as a PNG elsewhere, then fades back to scene 0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.IO;

public class Editor : MonoBehaviour
{
    private int width = 208, height = 117;
    /// <summary>
    /// Static so that EditorInputs can read the size and cell size to frame and clamp the camera.
    /// </summary>
    public static SimpleGrid<int> grid;
    public static Vector3 mapCenter;

    [SerializeField] private GameObject mapBorber;
    private Texture2D drawTexture;
    /// <summary>
    /// Dirty flag: every grid write sets it, and LateUpdate redraws once no matter how many cells
    /// changed.
    /// </summary>
    private static bool updateNeeded;

    [Header("Setup")]
    public GameObject setupCanvas;
    public GameObject fadeCanvas;
    public Slider widthSlider, heightSlider;
    public TextMeshProUGUI widthText, heightText;
    public Button startMapButton;
    public Image previewMap;
    private float maxPreviewWidth = 150;

    [Header("Paint")]
    public GameObject paintCanvas;
    public TextMeshProUGUI saveWarning;
    public Toggle landBtn;
    public Toggle crossingBtn, waterBtn;
    public Toggle brushButton, bucketButton;
    public Button revertButton;
    /// <summary>
    /// Undo data for the last bucket fill: the value it replaced and every cell it changed.
    /// </summary>
    private int bucketedColorId;
    private List<Vector2> recentlyBucketedPixels;
    public Slider brushSlider;
    public TextMeshProUGUI brushSizeText;
    public Transform brushTransform;

    /// <summary>
    /// colorId is the value painted (0 water, 1 land, 2 crossing); toolId 0 is the brush and 1 the
    /// bucket.
    /// </summary>
    private int colorId = 1, toolId = 0;
    private int brushSize;

    private void Start()
    {
        saveWarning.gameObject.SetActive(false);
        fadeCanvas.SetActive(true);

        // An existing map is loaded at the end of the first frame by a coroutine; otherwise the
        // setup sliders are primed for a new map.
        if(Settings.mapToEdit != null)
        {
            StartCoroutine(EditExistingMapAtEndOfFrame());
        }
        else
        {
            paintCanvas.SetActive(false);
            brushTransform.gameObject.SetActive(false);

            widthSlider.minValue = 50;
            // Integer division keeps width times height near 40000 cells: height 117 gives 40000 /
            // 117 = 341, which is under the 600 cap.
            widthSlider.maxValue = Mathf.Min(600, Mathf.FloorToInt(40000 / height));
            widthSlider.value = width;
            widthText.text = width.ToString();

            heightSlider.minValue = 50;
            heightSlider.maxValue = Mathf.Min(300, Mathf.FloorToInt(40000 / width));
            heightSlider.value = height;
            heightText.text = height.ToString();

            UpdatePreviewMap();
        }

        widthSlider.onValueChanged.AddListener(UpdateWidth);
        heightSlider.onValueChanged.AddListener(UpdateHeight);
        startMapButton.onClick.AddListener(CreateEmptyMap);

        landBtn.onValueChanged.AddListener(DrawLand);
        crossingBtn.onValueChanged.AddListener(DrawCrossing);
        waterBtn.onValueChanged.AddListener(DrawWater);

        brushButton.onValueChanged.AddListener(UseBrush);
        bucketButton.onValueChanged.AddListener(UseBucket);
        revertButton.onClick.AddListener(RevertBucket);
        brushSlider.onValueChanged.AddListener(SetBrushSize);
    }

    IEnumerator EditExistingMapAtEndOfFrame()
    {
        yield return new WaitForEndOfFrame();
        EditExistingMap();
    }

    private void OnDisable()
    {
        widthSlider.onValueChanged.RemoveAllListeners();
        heightSlider.onValueChanged.RemoveAllListeners();
        startMapButton.onClick.RemoveAllListeners();
        brushSlider.onValueChanged.RemoveAllListeners();
    }

    private void UpdateWidth(float value)
    {
        // Each size caps the other at about 50000 cells: width 208 gives floor(50000 / 208) = 240,
        // so the height cap is 240 rather than 300.
        heightSlider.maxValue = Mathf.Min(300, Mathf.FloorToInt(50000 / value));
        width = (int)value;
        widthText.text = width.ToString();
        UpdatePreviewMap();
    }

    private void UpdateHeight(float value)
    {
        widthSlider.maxValue = Mathf.Min(600, Mathf.FloorToInt(50000 / value));
        height = (int)value;
        heightText.text = height.ToString();
        UpdatePreviewMap();
    }

    /// <summary>
    /// Fits the longer side to 150 and scales the other side to keep the aspect: 208 by 117 gives
    /// 150 by about 84.4.
    /// </summary>
    private void UpdatePreviewMap()
    {
        float x, y;

        if(width > height)
        {
            x = maxPreviewWidth;
            y = maxPreviewWidth / width * height;
        }
        else
        {
            y = maxPreviewWidth;
            x = maxPreviewWidth / height * width;
        }

        previewMap.rectTransform.sizeDelta = new Vector2(x, y);
    }

    private void EditExistingMap()
    {
        setupCanvas.SetActive(false);
        paintCanvas.SetActive(true);
        brushTransform.gameObject.SetActive(true);
        Texture2D m = Settings.mapToEdit;
        // Cells are 0.2 world units wide, and each pixel of the texture is turned back into a cell
        // value.
        grid = new SimpleGrid<int>(m.width, m.height, 0.2f, default, () => 0, false, false);
        for (int x = 0; x < m.width; x++)
        {
            for (int y = 0; y < m.height; y++)
            {
                grid.SetValue(x, y, ColorToValue(m.GetPixel(x, y)));
            }
        }

        InitializeMapMeshAndTexture(m.width, m.height);
    }

    private void CreateEmptyMap()
    {
        setupCanvas.SetActive(false);
        paintCanvas.SetActive(true);
        brushTransform.gameObject.SetActive(true);
        grid = new SimpleGrid<int>(width, height, 0.2f, default, () => 0, false, false);

        InitializeMapMeshAndTexture(width, height);
    }

    private void InitializeMapMeshAndTexture(int _width, int _height)
    {
        // World center of the grid; EditorInputs centers and clamps the camera around this point.
        mapCenter = new Vector3(_width / 2f * grid.cellSize, _height / 2f * grid.cellSize);
        Vector3[] verts;
        Vector2[] UVs;
        int[] tris;

        Utils.CreateEmptyMeshArrays(1, out verts, out UVs, out tris);
        Utils.AddToMeshArrays(verts, UVs, tris, 0, mapCenter,
        new Vector3(_width, _height) * grid.cellSize, new Vector2(0, 1), new Vector2(1, 0), true);

        Mesh mesh = new Mesh();
        mesh.vertices = verts;
        mesh.uv = UVs;
        mesh.triangles = tris;

        GetComponent<MeshFilter>().mesh = mesh;
        drawTexture = new Texture2D(_width, _height);
        drawTexture.filterMode = FilterMode.Point;
        GetComponent<MeshRenderer>().material.mainTexture = drawTexture;
        // This collider is what the EditorInputs raycast hits before a stroke is accepted.
        gameObject.AddComponent<BoxCollider2D>();

        mapBorber.transform.position = mapCenter;
        // The border is two units wider than the map on each side.
        mapBorber.GetComponent<SpriteRenderer>().size = new Vector3(grid.width * grid.cellSize, grid.height * grid.cellSize) + new Vector3(4, 4);

        // EditorInputs subscribes its Init to ActionService.gridInitialized to set up the camera.
        ActionService.GridInitialized();
        // The starting brush is 3 cells; this call also sets the slider, the label and the
        // outline.
        SetBrushSize(3);
        updateNeeded = true;
    }

    private void LateUpdate()
    {
        if (updateNeeded) UpdateMapTexture();
    }

    private void UpdateMapTexture()
    {
        updateNeeded = false;

        // The array is row-major from the bottom row up, the order Texture2D.SetPixels expects, so
        // cell (x, y) lands on pixel (x, y).
        Color[] colors = new Color[grid.width * grid.height];

        for (int y = 0; y < grid.height; y++)
        {
            for (int x = 0; x < grid.width; x++)
            {
                colors[y * grid.width + x] = GetColor(x, y);
            }
        }

        drawTexture.SetPixels(colors);
        drawTexture.Apply();
    }

    private Color GetColor(int x, int y)
    {
        switch (grid.GetValue(x, y))
        {
            case 0: return Color.white;
            case 1: return Color.black;
            default: return Color.gray;
        }
    }

    /// <summary>
    /// Inverse of GetColor, so a saved map loads back unchanged: black (0) reads as 1, gray (0.5)
    /// as 2 and white (1) as 0.
    /// </summary>
    private int ColorToValue(Color color)
    {
        if (color.grayscale < 0.2f) return 1;
        if (color.grayscale < 0.8f) return 2;
        return 0;
    }

    private void Update()
    {
        brushTransform.position = Utils.GetMouseWorldPosition();
    }

    public void ToggleValue(Vector3 worldPosition, bool initialClick = false)
    {
        grid.GetXY(worldPosition, out int x, out int y);

        if (toolId == 0)
        {
            // A brush stroke can change cells that the fill recorded, so undoing the fill is
            // turned off.
            revertButton.interactable = false;
            // Covers brushSize cells on each axis: size 3 runs from -1 to 1 and size 4 from -2 to
            // 1, so even brushes lean down-left.
            for (int _x = -Mathf.FloorToInt((float)brushSize / 2); _x <= Mathf.CeilToInt((float)brushSize / 2) - 1; _x++)
            {
                for (int _y = -Mathf.FloorToInt((float)brushSize / 2); _y <= Mathf.CeilToInt((float)brushSize / 2) - 1; _y++)
                {
                    // A crossing paints only over water and leaves land as it is.
                    if (colorId != 2 || grid.GetValue(x + _x, y + _y) == 0)
                    {
                        grid.SetValue(x + _x, y + _y, colorId);
                    }
                }
            }

            updateNeeded = true;
        }
        else if (colorId != 2 && initialClick)
        {
            Paintbucket(x, y);
            updateNeeded = true;
        }
    }

    /// <summary>
    /// Breadth-first flood fill over the 4-neighbors that hold the clicked value, recording each
    /// changed cell for RevertBucket. A cell queued twice is skipped once it has been recolored.
    /// </summary>
    private void Paintbucket(int x, int y)
    {
        int toColorId = grid.GetValue(x, y);

        // Without this return the fill would never end, because recolored cells would still match
        // and keep queueing neighbors.
        if (toColorId == colorId) return;

        List<Vector2> queue = new List<Vector2>();
        queue.Add(new Vector2(x, y));
        recentlyBucketedPixels = new List<Vector2>();
        bucketedColorId = toColorId;

        while (queue.Count > 0)
        {
            Vector2 c = queue[0];
            int cellX = (int)c.x;
            int cellY = (int)c.y;
            queue.RemoveAt(0);

            if (grid.GetValue(cellX, cellY) != toColorId) continue;
            else
            {
                recentlyBucketedPixels.Add(c);
                grid.SetValue(cellX, cellY, colorId);
                queue.Add(new Vector2(cellX - 1, cellY));
                queue.Add(new Vector2(cellX + 1, cellY));
                queue.Add(new Vector2(cellX, cellY - 1));
                queue.Add(new Vector2(cellX, cellY + 1));
            }
        }

        revertButton.interactable = true;
    }

    /// <summary>
    /// Restores only the latest fill; revert is turned off afterwards, and also by any brush
    /// stroke.
    /// </summary>
    private void RevertBucket()
    {
        for (int i = 0; i < recentlyBucketedPixels.Count; i++)
        {
            grid.SetValue((int)recentlyBucketedPixels[i].x, (int)recentlyBucketedPixels[i].y, bucketedColorId);
        }

        updateNeeded = true;
        revertButton.interactable = false;
    }

    public void SetBrushSize(float size)
    {
        brushSlider.value = size;
        brushSize = (int)size;
        brushSizeText.text = brushSize.ToString();

        UpdateBrushMesh(size);
    }

    /// <summary>
    /// Outline corners are in cell units and the transform scales them by cellSize: size 3 gives
    /// ±1.5, and size 4 gives ±2 shifted by -0.5, which matches the brush loop's down-left lean.
    /// </summary>
    private void UpdateBrushMesh(float size)
    {
        brushTransform.localScale = grid.cellSize * Vector3.one;

        Vector3[] positions = new Vector3[]
        {
            new Vector3(-1, -1),
            new Vector3(-1, 1),
            new Vector3(1, 1),
            new Vector3(1, -1)
        };

        for (int i = 0; i < positions.Length; i++)
        {
            positions[i] *= size / 2;
        }

        if (size % 2 == 0)
        {
            for (int i = 0; i < positions.Length; i++)
            {
                positions[i] += new Vector3(-0.5f, -0.5f);
            }
        }

        brushTransform.GetComponent<LineRenderer>().SetPositions(positions);
    }

    private void SetColorId(int id)
    {
        colorId = id;
        brushButton.isOn = true;
        // A crossing cannot use the bucket, which matches the check in ToggleValue.
        bucketButton.interactable = id != 2;
    }

    private void DrawLand(bool use)
    {
        if (use)
        {
            SetColorId(1);
            SoundManager.Instance.PlaySmallButtonClick();
        }
    }

    private void DrawCrossing(bool use)
    {
        if (use)
        {
            SetColorId(2);
            SoundManager.Instance.PlaySmallButtonClick();
        }
    }

    private void DrawWater(bool use)
    {
        if (use)
        {
            SetColorId(0);
            SoundManager.Instance.PlaySmallButtonClick();
        }
    }

    private void UseBrush(bool use)
    {
        if (use)
        {
            toolId = 0;
            SoundManager.Instance.PlaySmallButtonClick();
            UpdateBrushMesh(brushSize);
        }
    }

    private void UseBucket(bool use)
    {
        if (use)
        {
            toolId = 1;
            SoundManager.Instance.PlaySmallButtonClick();
            // The bucket outline shows a single cell.
            UpdateBrushMesh(1);
        }
    }

    public void Quit()
    {
        StartCoroutine(FadeToScene(0));
    }

    /// <summary>
    /// Land is value 1; fewer than 2500 land cells blocks saving and shows a warning.
    /// </summary>
    public void SaveMap()
    {
        int landArea = 0;
        for (int x = 0; x < grid.width; x++)
        {
            for (int y = 0; y < grid.height; y++)
            {
                if (grid.GetValue(x, y) == 1) landArea++;
            }
        }

        if (landArea < 2500)
        {
            saveWarning.gameObject.SetActive(true);
            saveWarning.text = string.Format("Cannot save!\nMinimum of 2500 land tiles needed." +
                "You only have {0}.", landArea);
            return;
        }

        // WebGL keeps maps in memory: an edited map's texture is overwritten, and a new one is
        // added to Settings.customMaps. Other platforms write a PNG to wipMapPath when it is set,
        // or else to a new timestamped file.
        if (Application.platform == RuntimePlatform.WebGLPlayer)
        {
            if (Settings.mapToEdit != null)
            {
                // The sizes match because the grid and drawTexture were both built from this
                // texture.
                Settings.mapToEdit.SetPixels(drawTexture.GetPixels());
                Settings.mapToEdit.Apply();
            }
            else
            {
                Settings.customMaps.Add(drawTexture);
            }
        }
        else
        {
            if (!Directory.Exists(Settings.customMapFolder)) Directory.CreateDirectory(Settings.customMapFolder);
            byte[] bytes = drawTexture.EncodeToPNG();
            if(Settings.wipMapPath.Length > 0)
            {
                File.WriteAllBytes(Settings.wipMapPath, bytes);
            }
            else
            {
                File.WriteAllBytes(Settings.customMapFolder + "/map_" + System.DateTime.Now.ToString("MMdd_HHmmss") + ".png", bytes);
            }
        }

        StartCoroutine(FadeToScene(0));
    }

    private IEnumerator FadeToScene(int id)
    {
        fadeCanvas.GetComponentInChildren<Animator>().SetTrigger("FadeOut");
        // A realtime wait lets the fade finish even when the time scale is zero.
        yield return new WaitForSecondsRealtime(1);
        UnityEngine.SceneManagement.SceneManager.LoadScene(id);
    }
}
