/*
 * Moves this sprite to the capital of the active nation with the largest area, rechecking about
 * once a second while the game is active and any nation remains, and hides the sprite otherwise.
 */
using UnityEngine;

public class BiggestNationHighlight : MonoBehaviour
{


    private float timer;
    private readonly float updateFrequency = 1f;

    private SpriteRenderer spriteRenderer;

    // Start is called before the first frame update
    void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
    }

    // Update is called once per frame
    void Update()
    {
        if (Settings.gameState == Settings.GameState.Active && Wars.activeNations.Count > 0)
        {
            spriteRenderer.enabled = true;

            timer -= Time.deltaTime;
            // Timer starts at zero, so the first search runs on the first active frame.
            if (timer < 0)
            {
                timer = updateFrequency;

                Nation biggest = Wars.activeNations[0];
                foreach (Nation state in Wars.activeNations)
                {
                    // Strict comparison keeps the earliest nation on ties.
                    if (state.area > biggest.area)
                    {
                        biggest = state;
                    }
                }

                transform.localPosition = Map.grid.GetWorldPosition(biggest.capital, true);
            }
        }
        else
        {
            spriteRenderer.enabled = false;
        }
    }
}
