/*
 * Stateless helpers for logging, index wrapping, random directions, spawning text objects and
 * building quad meshes. The mesh pair works together: CreateEmptyMeshArrays sizes the arrays for N
 * quads, and AddToMeshArrays fills quad i with four vertices, four UVs and six triangle indices.
 * The mouse helpers all funnel into one overload that calls ScreenToWorldPoint, defaulting to
 * Camera.main and the current mouse position.
 */
using TMPro;
using UnityEngine;

public static class Utils {

    public static void Log(string separator, params object[] objects) {
        // An empty call logs nothing. Otherwise the values are joined by the separator, so Log(",
        // ", 1, "a") logs "1, a".
        if (objects.Length == 0) return;
        string message = objects[0].ToString();
        for (int i = 1; i < objects.Length; i++) {
            message += separator + objects[i].ToString();
        }
        Debug.Log(message);
    }

    /// <summary>
    /// Wraps past max back to min: with max 3, index 3 gives min and index 1 gives 2.
    /// </summary>
    public static int IncreaseIndexLoop(int currentIndex, int max, int min = 0) {
        currentIndex += 1;
        if (currentIndex > max) {
            return min;
        } else {
            return currentIndex;
        }
    }

    public static Vector3 GetRandomDir() {
        // A direction in the XZ plane with y always 0.
        return new Vector3(Random.Range(-1f, 1f), 0, Random.Range(-1f, 1f)).normalized;
    }

    public static Vector3 GetRandom4Dir() {
        // Components of magnitude 0.5 or more round to ±1, so (0.6, 0.8) becomes (1, 1). Diagonals
        // can therefore appear as well as the four axis directions.
        Vector3 vector = Random.insideUnitCircle.normalized;
        vector.x = Mathf.RoundToInt(vector.x);
        vector.y = Mathf.RoundToInt(vector.y);
        return vector;
    }

    /// <summary>
    /// The default Color is all zeros (transparent black), and callers that omit fontColor get that
    /// value.
    /// </summary>
    public static TextMesh CreateTextObject(string text, float fontSize, Color fontColor = default, TextAnchor anchor = TextAnchor.LowerLeft, Transform parent = null, Vector3 position = default) {
        // Create GameObject
        GameObject gameObject = new GameObject("Text", new System.Type[] { typeof(TextMesh) });
        // Set Transform, meshText script fields
        gameObject.transform.parent = parent;
        // With a parent, the position is applied as local rather than world.
        if (parent == null) {
            gameObject.transform.position = position;
        } else {
            gameObject.transform.localPosition = position;
        }
        TextMesh meshText = gameObject.GetComponent<TextMesh>();
        meshText.text = text;
        meshText.anchor = anchor;
        meshText.color = fontColor;
        meshText.characterSize = fontSize;
        return meshText;
    }

    public static TextMeshPro CreateTextMeshProObject(string text, float fontSize, Color fontColor, TextAlignmentOptions alignment, Vector3 position, Transform parent = null) {
        // Create GameObject
        GameObject gameObject = new GameObject("TMPro", new System.Type[] { typeof(TextMeshPro) });
        // Set Transform, script fields
        gameObject.transform.SetParent(parent);
        // SetParent keeps the world position, but the position set here overrides it in either
        // branch.
        if (parent == null) {
            gameObject.transform.position = position;
        } else {
            gameObject.transform.localPosition = position;
        }

        TextMeshPro textMesh = gameObject.GetComponent<TextMeshPro>();
        textMesh.text = text;
        textMesh.alignment = alignment;
        textMesh.color = fontColor;
        textMesh.fontSize = fontSize;
        return textMesh;
    }

    public static TextMeshProUGUI CreateTextMeshProUIObject(string text, float fontSize, Color fontColor, TextAlignmentOptions alignment, Vector3 position, Transform parent = null) {
        // Create GameObject
        GameObject gameObject = new GameObject("TMPro", new System.Type[] { typeof(TextMeshProUGUI) });
        // Set Transform, script fields
        gameObject.transform.SetParent(parent);
        if (parent == null) {
            gameObject.transform.position = position;
        } else {
            gameObject.transform.localPosition = position;
        }

        TextMeshProUGUI textMesh = gameObject.GetComponent<TextMeshProUGUI>();
        textMesh.text = text;
        textMesh.alignment = alignment;
        textMesh.color = fontColor;
        textMesh.fontSize = fontSize;
        return textMesh;
    }

    public static void CreateEmptyMeshArrays(int quadCount, out Vector3[] vertices, out Vector2[] uvs, out int[] triangles) {
        // Each quad takes 4 vertices, 4 UVs and 6 triangle indices, so 10 quads need arrays of 40,
        // 40 and 60.
        vertices = new Vector3[4 * quadCount];
        uvs = new Vector2[4 * quadCount];
        triangles = new int[6 * quadCount];
    }

    public static void AddToMeshArrays(Vector3[] vertices, Vector2[] uvs, int[] triangles, int index, Vector3 position, Vector3 quadSize, Vector2 uv00, Vector2 uv11, bool updateVertices = true) {
        // Relocate vertices
        int verticeIndex = index * 4;
        // Quad index i owns vertices 4i to 4i+3 and triangle slots 6i to 6i+5.
        int a = verticeIndex; // 0
        int b = verticeIndex + 1; // 1
        int c = verticeIndex + 2; // 2
        int d = verticeIndex + 3; // 3

        // When this is false, only the UVs are rewritten, so a quad's texture region can change
        // without moving it. In that case the halving of quadSize and the vertex and triangle
        // writes are skipped.
        if (updateVertices) {
            // Float split for readability
            quadSize *= .5f;

            // B C
            // A D
            vertices[a] = position + new Vector3(-quadSize.x, -quadSize.y); // bottom left
            vertices[b] = position + new Vector3(-quadSize.x, +quadSize.y); // top left
            vertices[c] = position + new Vector3(+quadSize.x, +quadSize.y); // top right
            vertices[d] = position + new Vector3(+quadSize.x, -quadSize.y); // bottom right

            // Relocate triangles
            int trianglesIndex = index * 6;
            // The two triangles A-B-C and A-C-D are both wound clockwise when seen looking along
            // +z, which Unity treats as the front face.
            triangles[trianglesIndex + 0] = a;
            triangles[trianglesIndex + 1] = b;
            triangles[trianglesIndex + 2] = c;

            triangles[trianglesIndex + 3] = a;
            triangles[trianglesIndex + 4] = c;
            triangles[trianglesIndex + 5] = d;
        }

        // Relocate UVs
        uvs[a] = new Vector2(uv00.x, uv11.y);
        // With uvs[a] above, the bottom vertices A and D take uv11.y and the top vertices B and C
        // take uv00.y. So when uv00.y is below uv11.y, the texture's v axis runs opposite to the
        // quad's y.
        uvs[b] = new Vector2(uv00.x, uv00.y);
        uvs[c] = new Vector2(uv11.x, uv00.y);
        uvs[d] = new Vector2(uv11.x, uv11.y);
    }


    // Get Mouse Position
    public static Vector3 GetMouseWorldPosition() {
        // Zeroing z puts the result on the z = 0 plane whatever the camera's depth.
        Vector3 mousePosition = GetMouseWorldPositionWithZ(Camera.main);
        mousePosition.z = 0f;
        return mousePosition;
    }
    // Get Mouse Position with Z axis
    public static Vector3 GetMouseWorldPositionWithZ() {
        return GetMouseWorldPositionWithZ(Input.mousePosition, Camera.main);
    }
    // Get Mouse Position with Z axis using Camera
    public static Vector3 GetMouseWorldPositionWithZ(Camera worldCamera) {
        return GetMouseWorldPositionWithZ(Input.mousePosition, worldCamera);
    }
    // Get Mouse Position with Z axis using Camera and ScreenPosition
    public static Vector3 GetMouseWorldPositionWithZ(Vector3 screenPosition, Camera worldCamera) {
        // The z of screenPosition is taken as the distance in front of the camera;
        // Input.mousePosition has z 0.
        return worldCamera.ScreenToWorldPoint(screenPosition);
    }

}
