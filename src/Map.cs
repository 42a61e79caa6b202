/*
 * Turns a grayscale map image into a shared static grid of LandTile values and draws it in one of
 * two ways. Start reads each pixel into a tile (walkable if grayscale is below 0.8, land if below
 * 0.2), sizes the water and border sprites around the map, then builds the first mesh. Other code
 * raises the static updateMesh flag, and LateUpdate redraws once and clears it. With useTexture
 * set, one quad shows a texture whose pixels come from GetColor. Otherwise every tile gets its own
 * quad, and its UVs carry the nation colour index and war status.
 */
using System.Collections.Generic;
using UnityEngine;

public class Map : MonoBehaviour {
    /// <summary>
    /// Static, so other code reaches the tiles through Map.grid; it is empty until Start has run.
    /// </summary>
    public static SimpleGrid<LandTile> grid;
    public static bool updateMesh;
    public static Vector3 mapCenter;
    public static int longerMeasurement;


    [SerializeField] private Texture2D mapTexture;
    [SerializeField] private Texture2D colorTexture;
    [SerializeField] private GameObject mapBorber;
    [SerializeField] private GameObject water;


    Mesh mesh;
    public bool useTexture;
    Texture2D changingTexture;
    /// <summary>
    /// Pixels of colorTexture, filled only in texture mode. GetColor indexes this array, so calling
    /// it in mesh mode finds it unset.
    /// </summary>
    static Color32[] colors;


    private void Start()
    {
        // A selected map's sprite replaces the texture assigned in the inspector.
        if (Settings.selectedMap.sprite != null)
        {
            this.mapTexture = Settings.selectedMap.sprite.texture;
        }
        grid = new SimpleGrid<LandTile>(mapTexture.width, mapTexture.height, 0.2f, default(Vector3), () => new LandTile(0, 0), false, false);
        longerMeasurement = Mathf.Max(grid.width, grid.height);
        // Example: a 500x300 texture with cell size 0.2 gives a centre of (50, 30).
        mapCenter = new Vector3(grid.width / 2f * grid.cellSize, grid.height / 2f * grid.cellSize);
        water.transform.position = Map.mapCenter;
        water.GetComponent<SpriteRenderer>().size = new Vector3(grid.width * grid.cellSize, grid.height * grid.cellSize);
        mapBorber.transform.position = Map.mapCenter;
        // The border is 4 units wider and taller than the water, so it sticks out 2 units on each
        // side.
        mapBorber.GetComponent<SpriteRenderer>().size = new Vector3(grid.width * grid.cellSize, grid.height * grid.cellSize) + new Vector3(4, 4);
        int landCount = 0;
        for (int i = 0; i < grid.width; i++)
        {
            for (int j = 0; j < grid.height; j++)
            {
                LandTile landTile = new LandTile(i, j);
                landTile.walkable = (mapTexture.GetPixel(i, j).grayscale < 0.8f);
                landTile.land = (mapTexture.GetPixel(i, j).grayscale < 0.2f);
                if (landTile.land)
                {
                    landCount++;
                }
                grid.SetValue(i, j, landTile);
            }
        }
        // Called once every tile is filled, so any listener that reads the grid finds it complete.
        ActionService.GridInitialized();
        Debug.Log((grid.width * grid.height).ToString() + " tiles, " + landCount.ToString() + " land tiles.");
        this.mesh = new Mesh();
        // In mesh mode there is one quad per tile, so the vertex count can pass the 65535 limit of
        // 16-bit indices.
        this.mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        this.changingTexture = new Texture2D(grid.width, grid.height);
        // Point filtering and clamping keep each texel a sharp tile with no colour bleeding from
        // the opposite edge.
        this.changingTexture.filterMode = FilterMode.Point;
        this.changingTexture.wrapMode = TextureWrapMode.Clamp;
        GetComponent<MeshFilter>().mesh = this.mesh;
        if (this.useTexture)
        {
            colors = colorTexture.GetPixels32();
            GetComponent<MeshRenderer>().material.mainTexture = this.changingTexture;
            this.UpdateMapTexture(true);
        }
        else
        {
            GetComponent<MeshRenderer>().material.mainTexture = this.colorTexture;
            this.UpdateMapMesh(true);
        }
        // Added after the mesh is assigned, so the collider can fit itself to the rendered bounds.
        gameObject.AddComponent<BoxCollider2D>();
    }


    private void LateUpdate()
    {
        if (Map.updateMesh)
        {
            // Cleared before redrawing, so a flag set again during the redraw causes one more
            // redraw on the next frame.
            Map.updateMesh = false;
            if (this.useTexture)
            {
                this.UpdateMapTexture(false);
                return;
            }
            this.UpdateMapMesh(false);
        }
    }

    private void UpdateMapTexture(bool updateMesh = false)
    {
        if (updateMesh)
        {
            Vector3[] vertices;
            Vector2[] uv;
            int[] triangles;
            Utils.CreateEmptyMeshArrays(1, out vertices, out uv, out triangles);
            // A single quad covering the whole grid, centred on mapCenter. Its UV arguments run
            // from (0,1) to (1,0).
            Utils.AddToMeshArrays(vertices, uv, triangles, 0, Map.mapCenter, new Vector3(grid.width, grid.height) * grid.cellSize, new Vector2(0f, 1f), new Vector2(1f, 0f), true);
            this.mesh.vertices = vertices;
            this.mesh.triangles = triangles;
            this.mesh.uv = uv;
        }
        // Row-major with y as the row, which is the bottom-to-top, left-to-right order
        // Texture2D.SetPixels expects. Example: on a 4-wide grid, tile (1,2) goes to index 9.
        Color[] pixels = new Color[grid.width * grid.height];
        for (int i = 0; i < grid.height; i++)
        {
            for (int j = 0; j < grid.width; j++)
            {
                pixels[i * grid.width + j] = Map.GetColor(j, i);
            }
        }
        this.changingTexture.SetPixels(pixels);
        // Apply uploads the new pixels to the GPU; without it the changes never appear.
        this.changingTexture.Apply();
    }

    /// <summary>
    /// Scans column by column, so tiles come out sorted by x and then by y. Returns a new list,
    /// which is empty if no tile is land.
    /// </summary>
    public static List<LandTile> GetLandTiles()
    {
        var list = new List<LandTile>();
        for (int i = 0; i < Map.grid.width; i++)
        {
            for (int j = 0; j < Map.grid.height; j++)
            {
                if (Map.grid.GetValue(i, j).land)
                {
                    list.Add(Map.grid.GetValue(i, j));
                }
            }
        }
        return list;
    }

    public static Color GetColor(int x, int y)
    { // for texture
        LandTile landTile = Map.grid.GetValue(x, y);
        if (landTile.nation == null) // empty land
        {
            if (landTile.land)
                return Color.white;
            return new Color(0, 0, 0, 0);
        }
        Color color;
        if (landTile.nation.wars.Count > 0) // nation is at war
        {
            // A nation at war reads the colour 100 entries further on in the colour texture.
            color = Map.colors[landTile.nation.colorId + 100];
        }
        else
        {
            color = Map.colors[landTile.nation.colorId];
        }
        // Nation-owned tiles that are not land are drawn at 0.4 alpha only while displayCrossings
        // is on; otherwise they are invisible.
        color.a = landTile.land ? 1f : (!landTile.land && Settings.displayCrossings ? 0.4f : 0);
        return color;
    }

    private void UpdateMapMesh(bool updateMesh = false)
    {
        Vector3[] vertices;
        Vector2[] uv;
        int[] triangles;
        Utils.CreateEmptyMeshArrays(grid.width * grid.height, out vertices, out uv, out triangles);
        for (int i = 0; i < grid.width; i++)
        {
            for (int j = 0; j < grid.height; j++)
            {
                // Column-major and unique for each tile. Example: with height 3, tile (2,1) gets
                // quad 7.
                int quadIndex = i * grid.height + j;
                var landTile = grid.GetValue(i, j);
                var shaderAlpha = 0.6f; // Default grayscale empty land
                var shaderWarStatus = 0f; // Not at war
                if (landTile.land)
                {
                    if (landTile.nation != null)
                    {
                        shaderWarStatus = (landTile.nation.wars.Count > 0) ? 1f : 0.7f;
                        // Encodes the colour index for the shader. Example: colorId 10 gives 10/50
                        // + 0.01 = 0.21. Unowned land uses 0, and tiles that are not land keep
                        // 0.6.
                        shaderAlpha = ((float)landTile.nation.colorId / 50) + 0.01f;
                    }
                    else
                    {
                        shaderAlpha = 0f; // Empty land color
                    }
                }
                Vector3 quadSize = grid.cellSize * new Vector3(1, 1);
                Vector2 gridFillValue = new Vector2(shaderAlpha, shaderWarStatus);
                // Both UV arguments get the same pair, so the whole quad carries one alpha and one
                // war value.
                Utils.AddToMeshArrays(vertices, uv, triangles, quadIndex, grid.GetWorldPosition(i, j, true), quadSize, gridFillValue, gridFillValue, updateMesh);
            }
        }
        if (updateMesh)
        {
            this.mesh.vertices = vertices;
            this.mesh.triangles = triangles;
        }
        // Without a geometry rebuild, only the UVs reach the mesh, and vertex positions and
        // triangles stay as they were set in Start.
        this.mesh.uv = uv;
    }
}
