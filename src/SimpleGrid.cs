/*
 * A fixed-size 2D grid that maps world positions to cells of cellSize and stores one object per
 * cell, each built by the factory at construction. Writes through SetValue raise
 * OnGridValueChanged; ManualUpdate raises it for cell (0,0) without changing anything. The
 * optional debug modes draw cell lines for 100 seconds and show each cell's ToString in a text
 * mesh, which SetValue refreshes.
 */
using System;
using UnityEngine;

public class SimpleGrid<TGridObject> {

    public event EventHandler<GridValueChangedEventArgs> OnGridValueChanged;
    public class GridValueChangedEventArgs : EventArgs {
        public int x;
        public int y;
    }

    public readonly int width;
    public readonly int height;
    public readonly float cellSize;

    private Vector3 originPosition;
    private TGridObject[,] gridArray;
    private TextMesh[,] debugTextMeshes;

    public bool debugLines;
    public bool debugValues;

    public SimpleGrid(int _width, int _height, float _cellSize, Vector3 _originPosition, Func<TGridObject> createGridObject, bool _debugLines = false, bool _debugValues = false) {
        this.width = _width;
        this.height = _height;
        this.cellSize = _cellSize;
        this.originPosition = _originPosition;
        this.debugLines = _debugLines;
        this.debugValues = _debugValues;

        gridArray = new TGridObject[_width, _height];
        for (int x = 0; x < gridArray.GetLength(0); x++) {
            for (int y = 0; y < gridArray.GetLength(1); y++) {
                // The factory runs once per cell, width * height times in all.
                gridArray[x, y] = createGridObject();
            }
        }

        // Allocated only when debugValues is true at construction.
        if (debugValues) {
            debugTextMeshes = new TextMesh[_width, _height];
        }

        for (int x = 0; x < gridArray.GetLength(0); x++) {
            for (int y = 0; y < gridArray.GetLength(1); y++) {
                if (debugValues) {
                    debugTextMeshes[x, y] = Utils.CreateTextObject(gridArray[x, y].ToString(), 0.1f, anchor: TextAnchor.UpperLeft, position: GetWorldPosition(x, y, true));
                }
                if (debugLines) {
                    // Each cell draws only its left and bottom edges; the two lines after the loop
                    // add the top and right borders.
                    Debug.DrawLine(GetWorldPosition(x, y), GetWorldPosition(x, y + 1), Color.white, 100);
                    Debug.DrawLine(GetWorldPosition(x, y), GetWorldPosition(x + 1, y), Color.white, 100);
                }
            }
        }
        if (debugLines) {
            Debug.DrawLine(GetWorldPosition(0, _height), GetWorldPosition(_width, _height), Color.white, 100);
            Debug.DrawLine(GetWorldPosition(_width, 0), GetWorldPosition(_width, _height), Color.white, 100);
        }
    }

    public void SetValue(int x, int y, TGridObject value) {
        // Out-of-range writes are ignored, and no event is raised for them.
        if (x >= 0 && y >= 0 && x < width && y < height) {
            gridArray[x, y] = value;
            if (debugValues) {
                debugTextMeshes[x, y].text = value.ToString();
            }

            OnGridValueChanged?.Invoke(this, new GridValueChangedEventArgs { x = x, y = y });
        }
    }

    public void SetValue(Vector3 worldPosition, TGridObject value) {
        GetXY(worldPosition, out int x, out int y);
        SetValue(x, y, value);
    }

    public void ManualUpdate() {
        OnGridValueChanged?.Invoke(this, new GridValueChangedEventArgs { x = 0, y = 0 });
    }

    public TGridObject GetValue(int x, int y) {
        // Clamping maps an out-of-range read to the nearest edge cell, so GetValue(-3, 2) returns
        // cell (0, 2). The default branch is reached only when a dimension is 0.
        x = Mathf.Clamp(x, 0, width - 1);
        y = Mathf.Clamp(y, 0, height - 1);

        if (x >= 0 && y >= 0 && x < width && y < height) {
            return gridArray[x, y];
        } else {
            return default(TGridObject);
        }
    }

    /// <summary>
    /// Returns the internal array itself, so writes into it bypass SetValue and raise no event.
    /// </summary>
    public TGridObject[,] GetMatrix() {
        return gridArray;
    }

    public TGridObject GetValue(Vector3 worldPosition) {
        GetXY(worldPosition, out int x, out int y);
        return GetValue(x, y);
    }

    public Vector3 GetWorldPosition(LandTile tile, bool cellMiddle = false) {
        return GetWorldPosition(tile.x, tile.y, cellMiddle);
    }

    public Vector3 GetWorldPosition(int x, int y, bool cellMiddle = false) {
        if (cellMiddle) {
            // cellMiddle shifts by half a cell: with cellSize 2 and origin 0, cell (1, 1) gives
            // (3, 3).
            return new Vector3(x, y) * cellSize + originPosition + new Vector3(1, 1) * cellSize / 2f;
        } else {
            return new Vector3(x, y) * cellSize + originPosition;
        }

    }

    public void GetXY(Vector3 worldPosition, out int x, out int y) {
        // Floor sends positions left of or below the origin to negative indices. For example, x =
        // -0.5 with cellSize 1 gives -1, which SetValue ignores and GetValue clamps to 0.
        x = Mathf.FloorToInt((worldPosition - originPosition).x / cellSize);
        y = Mathf.FloorToInt((worldPosition - originPosition).y / cellSize);
    }
}
