/*
 * Places an army marker on one land tile and drives its attacks. Setup must run first, since it
 * stores the tile, the nation and the renderer, and it styles the marker by tile kind. Update
 * counts the timer down and calls Tick when it expires. Tick attacks a random neighbor through
 * Wars.Attack and resets the timer by tile kind. The army destroys itself when its tile changes
 * nation, or when an empty tile has no attacks left.
 */
using UnityEngine;
using TMPro;

public class Army : MonoBehaviour
{
    /// <summary>
    /// The first tick comes half a second after spawn; Tick sets every later delay.
    /// </summary>
    private float tickTimer = 0.5f;
    private LandTile land;
    public int x, y;
    public Nation myNation;

    private SpriteRenderer spriteRenderer;

    private TextMeshPro capitalText;

    public void Setup(int x, int y, LandTile t)
    {
        this.x = x;
        this.y = y;
        land = t;
        myNation = t.nation;

        spriteRenderer = GetComponent<SpriteRenderer>();

        // The checks run in order, so a tile that passes several checks takes the first style.
        if (land.isEmpty())
        {
            spriteRenderer.enabled = Settings.displayTroops;
            spriteRenderer.color = Color.black;
            transform.localScale = 0.5f * Vector3.one;
        }
        else if (land.isCapital())
        {
            spriteRenderer.color = Color.red;
            name = "Capital - " + myNation.name;
            capitalText = Utils.CreateTextMeshProObject(t.nation.name, 5, Color.black, TextAlignmentOptions.Center, Vector3.up * 0.5f, transform);
            capitalText.sortingLayerID = SortingLayer.NameToID("NationNames");
        }
        else if (land.isCity())
        {
            spriteRenderer.color = Color.white;
            name = "City - " + myNation.name;
        }
        else if (land.isCore())
        {
            spriteRenderer.color = Color.green;
            name = "Core - " + myNation.name;
        }
    }

    void Update()
    {
        tickTimer -= Time.deltaTime;

        if (tickTimer < 0) Tick();

        if (land.isEmpty())
        {
            spriteRenderer.enabled = Settings.displayTroops;
        }
        else if (land.isCapital() && capitalText != null)
        {
            capitalText.text = myNation.name;
        }
    }

    private void Tick()
    {
        // If the tile is no longer held by this nation, the army goes and makes no attack. Destroy
        // runs only at frame end, so the tick returns at once.
        if (land.nation != myNation)
        {
            Destroy(gameObject);
            return;
        }

        bool isWithinOwnTerritory = Wars.IsWithinOwnTerritory(myNation, x, y);

        // At peace and inside its own territory the count is cleared, so on an empty tile the
        // check below removes the army.
        if (myNation.wars.Count == 0 && isWithinOwnTerritory)
        {
            land.attacks = 0;
        }

        if (land.isEmpty() && land.attacks < 1)
        {
            Destroy(gameObject);
            return;
        }

        Vector3 dir = Utils.GetRandom4Dir();
        Wars.Attack(land, x, y, x + (int)dir.x, y + (int)dir.y);

        if (land.isEmpty())
        {
            // Example: modifier 2 with area 0 gives 0.1 + 0.8 = 0.9 s; modifier 1 with half the
            // land gives -0.2, which is raised to 0.1.
            tickTimer = Mathf.Max(0.1f, 0.1f + myNation.warCountModifier * myNation.warCountModifier * 0.2f - (float)myNation.area / Settings.selectedMap.landArea);
        }
        else if (land.isCore())
        {
            tickTimer = 0.05f;
        }
        else
        {
            tickTimer = 0.1f;
        }
    }
}
