/*
 * Runs a horizontal swipe menu. Each child is mapped to an evenly spaced scrollbar value. Each
 * frame, the child nearest the current scroll value is selected, reported to MainMenu and
 * enlarged, while the scrollbar eases toward that child.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SwipeMenu : MonoBehaviour
{
    [SerializeField]
    Scrollbar scrollBar;

    [SerializeField]
    MainMenu menu;

    [SerializeField]
    RectTransform canvas;

    HorizontalLayoutGroup horizontalLayout;

    /// <summary>
    /// Target scroll value from 0 to 1; mouse dragging and the arrow or A/D keys set it.
    /// </summary>
    private float scroll_pos;
    float[] pos;
    float distance;

    /// <summary>
    /// Starts at -1 so the first frame always reports a selection to the menu.
    /// </summary>
    int selectedIndex = -1;

    /// <summary>
    /// Passed to SelectionChanged so the menu can tell whether a selection came from the player or
    /// from the automatic first pick.
    /// </summary>
    bool firstInputDone;


    // Start is called before the first frame update
    void Start()
    {
        horizontalLayout = GetComponent<HorizontalLayoutGroup>();

        pos = new float[transform.childCount];
        // Spacing between stops. With 5 children it is 0.25, giving stops at 0, 0.25, 0.5, 0.75
        // and 1.
        distance = 1f / (pos.Length - 1f);
        for (int i = 0; i < pos.Length; i++)
        {
            pos[i] = distance * i;
        }
    }

    /// <summary>
    /// Waits a frame so layout has settled before jumping to the fourth stop, which needs at least
    /// four children.
    /// </summary>
    IEnumerator MoveToStartLocation()
    {
        yield return new WaitForEndOfFrame();
        scroll_pos = pos[3];
        scrollBar.value = scroll_pos;
    }


    void Update()
    {
        int padding;

        // Side padding that centres a 400-wide item. For example, a 1920 canvas gives (1920 - 400)
        // / 2 = 760 on each side.
        padding = Mathf.RoundToInt((canvas.sizeDelta.x - 400f) / 2);

        horizontalLayout.padding = new RectOffset(padding, padding, 0, 0);


        if (Input.GetMouseButton(0))
        {
            firstInputDone = true;
            // While dragging, the scrollbar leads and scroll_pos follows it.
            scroll_pos = scrollBar.value;
        }
        else if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.A))
        {
            firstInputDone = true;
            scroll_pos = Mathf.Max(scroll_pos - distance, 0);
        }
        else if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.D))
        {
            firstInputDone = true;
            scroll_pos = Mathf.Min(scroll_pos + distance, 1);
        }

        for (int i = 0; i < pos.Length; i++)
        {
            // Selects the stop within half a spacing of scroll_pos. The bounds are strict, so a
            // value exactly on a midpoint selects nothing that frame.
            if (scroll_pos < (pos[i] + (distance / 2)) && scroll_pos > (pos[i] - (distance / 2)))
            {
                // menu has changed to 'i'
                if (selectedIndex != i)
                {
                    selectedIndex = i;
                    menu.SelectionChanged(selectedIndex, firstInputDone);
                }

                if (!Input.GetMouseButton(0))
                {
                    // Moves 3% of the remaining gap each frame, an eased snap that leaves
                    // scroll_pos unchanged.
                    scrollBar.value = Mathf.Lerp(scrollBar.value, pos[i], 3 * .01f);
                }

                transform.GetChild(i).localScale = Vector2.Lerp(transform.GetChild(i).localScale, new Vector2(1f, 1f), .1f);

            }
            else
            {
                transform.GetChild(i).localScale = Vector2.Lerp(transform.GetChild(i).localScale, new Vector2(.5f, .5f), .1f);
            }
        }
    }

    /// <summary>
    /// Rebuilds the stops for one child fewer than the current child count, then re-reports the
    /// current index so the menu updates.
    /// </summary>
    public void RemovePosition()
    {
        pos = new float[transform.childCount - 1];
        distance = 1f / (pos.Length - 1f);
        for (int i = 0; i < pos.Length; i++)
        {
            pos[i] = distance * i;
        }

        menu.SelectionChanged(selectedIndex, firstInputDone);
    }
}
