/*
 * Shows a ten-bar ranking panel of nations by area or by age. It has three views: the current
 * largest, the current smallest, and an all-time list that keeps destroyed nations. A graph-group
 * event from ActionService toggles the panel and picks the measure, while the Select methods pick
 * the view. GatherData rebuilds the four ranking lists from Wars.activeNations, and UpdateCanvas
 * then draws the active one into the bars; the two run together on every change and every half
 * second from Update. Clicking a bar finds the nation drawn there and asks ActionService to focus
 * it.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StatsManager : MonoBehaviour
{
    /// <summary>
    /// The measure the panel ranks by; None means the panel is hidden and UpdateCanvas draws
    /// nothing.
    /// </summary>
    public enum GraphGroup
    {
        None,
        Area,
        Age
    }
    /// <summary>
    /// The view within a measure: Max lists current nations from the top, Min lists them from the
    /// bottom, and TotalMax is the all-time list that keeps destroyed nations.
    /// </summary>
    public enum GraphType
    {
        Min,
        Max,
        TotalMax
    }

    private GraphGroup activeGroup = GraphGroup.None;

    private GraphType activeGraph = GraphType.Max;

    [SerializeField]
    private Transform barContainer;
    [SerializeField]
    private GameObject statsContainer;
    [SerializeField]
    private TextMeshProUGUI graphTitle;
    [SerializeField]
    private TextMeshProUGUI yearText;

    /// <summary>
    /// One Image per bar, taken from the container's children in Start. The container must have at
    /// most ten children, each with an Image and a Button, or Start runs past the array or throws.
    /// </summary>
    private readonly Image[] barImages = new Image[10];

    /// <summary>
    /// All-time area ranking, largest first and at most ten entries. Destroyed nations stay as
    /// records, while living nations are removed and ranked again by maxArea on each GatherData.
    /// </summary>
    private List<Nation> totalArea10;
    /// <summary>
    /// Every current nation sorted by area, largest first; it is not capped at ten, so the Min view
    /// reads from its end.
    /// </summary>
    private List<Nation> area10;
    /// <summary>
    /// Every current nation sorted by getAge, oldest first, uncapped like area10.
    /// </summary>
    private List<Nation> age10;
    /// <summary>
    /// All-time age ranking, kept the same way as totalArea10 but by getAge.
    /// </summary>
    private List<Nation> totalAge10;

    /// <summary>
    /// Seconds until the next periodic refresh; every manual refresh resets it to 0.5, so a timed
    /// refresh never comes right after one.
    /// </summary>
    private float updateTimer;

    void Start()
    {
        // The panel starts hidden, matching activeGroup None.
        statsContainer.SetActive(false);

        totalArea10 = new List<Nation>();
        area10 = new List<Nation>();
        age10 = new List<Nation>();
        totalAge10 = new List<Nation>();

        // Subscribed here and removed in OnDestroy, so the handler does not outlive this object.
        ActionService.switchGraphGroup += UpdateGroup;

        for (int i = 0; i < barContainer.childCount; ++i)
        {
            barImages[i] = barContainer.GetChild(i).GetComponent<Image>();

            // Copy of the loop index, so each listener gets its own bar number instead of the
            // shared loop variable's final value.
            int buttonIndex = i;
            barImages[i].GetComponent<Button>().onClick.AddListener(delegate { ClickBar(buttonIndex); });
        }
    }

    void OnDestroy()
    {
        ActionService.switchGraphGroup -= UpdateGroup;

        for (int i = 0; i < barContainer.childCount; ++i)
        {
            barImages[i].GetComponent<Button>().onClick.RemoveAllListeners();
        }
    }

    /// <summary>
    /// Works as a toggle: the group already shown hides the panel, and any other group shows it and
    /// redraws at once. Example: Area then Area again hides the panel; Area then Age switches
    /// without hiding.
    /// </summary>
    private void UpdateGroup(GraphGroup group)
    {
        if (group == activeGroup)
        {
            statsContainer.SetActive(false);
            activeGroup = GraphGroup.None;
        }
        else
        {
            statsContainer.SetActive(true);

            activeGroup = group;
            updateTimer = 0.5f;
            GatherData();
            UpdateCanvas();
        }
    }

    /// <summary>
    /// Each of these three forwards a fixed view to UpdateGraph.
    /// </summary>
    public void SelectMin(bool state)
    {
        UpdateGraph(GraphType.Min);
    }

    public void SelectMax(bool state)
    {
        UpdateGraph(GraphType.Max);
    }

    public void SelectTotalMax(bool state)
    {
        UpdateGraph(GraphType.TotalMax);
    }

    /// <summary>
    /// Refreshes only when the view really changes, so repeated calls for the same view do nothing.
    /// </summary>
    private void UpdateGraph(GraphType type)
    {
        if (type != activeGraph)
        {
            activeGraph = type;
            updateTimer = 0.5f;
            GatherData();
            UpdateCanvas();
        }
    }

    void Update()
    {
        // Time.deltaTime is scaled by Time.timeScale, so the half-second refresh follows game
        // speed.
        updateTimer -= Time.deltaTime;

        if (updateTimer < 0)
        {
            updateTimer = 0.5f;
            // Data is gathered even while the panel is hidden; UpdateCanvas then returns early for
            // None.
            GatherData();
            UpdateCanvas();
        }

        // One year per second of scaled time since Settings.dayZeroTime, rounded down; for
        // example, 12.7 seconds gives Year: 12.
        yearText.text = "Year: " + Mathf.Floor(Time.time - Settings.dayZeroTime);
    }

    private void GatherData()
    {
        //Remove nations that still exist, they are ranked again below
        totalArea10.RemoveAll(nation => !nation.destroyed);
        // Number of destroyed records kept, used with the active count as an upper bound when
        // trimming.
        int originalTotalAreaCount = totalArea10.Count;

        //Working with nations
        foreach (Nation nation in Wars.activeNations)
        {
            //Check if nations are in the current top10
            for (int i = 0; i < 10; ++i)
            {
                // Reaching the end of a list shorter than ten appends the nation in last place; a
                // nation that beats none of ten full entries falls out of the loop and is left
                // out.
                if (i == totalArea10.Count)
                {
                    //Add nation if not added
                    totalArea10.Add(nation);
                    break;
                }
                else if (totalArea10[i] != nation && nation.maxArea > totalArea10[i].maxArea)
                {
                    // The nation beats the entry at i, so it goes in front of it, and the list is
                    // cut back to ten. Example: records A (50) and B (30) with living C at maxArea
                    // 40: 40 is not above 50 but is above 30, so C is inserted at 1, giving A, C,
                    // B.
                    totalArea10.Insert(i, nation);
                    if (totalArea10.Count > 10 || totalArea10.Count > Wars.activeNations.Count + originalTotalAreaCount)
                    {
                        totalArea10.RemoveAt(totalArea10.Count - 1);
                    }
                    break;
                }
            }
        }

        //Active Area
        area10.Clear();
        foreach (Nation nation in Wars.activeNations)
        {
            // The copy replaces the cleared list, so area10 holds every active nation, not just
            // ten; with no active nations the loop does not run and area10 stays empty.
            area10 = new List<Nation>(Wars.activeNations);
            area10.Sort((x, y) => y.area.CompareTo(x.area));
        }

        //Oldest 10
        age10.Clear();
        foreach (Nation nation in Wars.activeNations)
        {
            age10 = new List<Nation>(Wars.activeNations);
            // Comparing y to x sorts oldest first.
            age10.Sort((x, y) => y.getAge().CompareTo(x.getAge()));
        }

        //Oldest total 10
        //Remove nations that still exist, they are ranked again below
        totalAge10.RemoveAll(nation => !nation.destroyed);
        // Same insertion as the area ranking, with getAge in place of maxArea.
        int originalTotalAgeCount = totalAge10.Count;
        //Working with nations
        foreach (Nation nation in Wars.activeNations)
        {
            //Check if nations are in the current top10
            for (int i = 0; i < 10; ++i)
            {
                if (i == totalAge10.Count)
                {
                    //Add nation if not added
                    totalAge10.Add(nation);
                    break;
                }
                else if (totalAge10[i] != nation && nation.getAge() > totalAge10[i].getAge())
                {
                    totalAge10.Insert(i, nation);
                    if (totalAge10.Count > 10 || totalAge10.Count > Wars.activeNations.Count + originalTotalAgeCount)
                    {
                        totalAge10.RemoveAt(totalAge10.Count - 1);
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Writes the list chosen by activeGroup and activeGraph into the ten bars: a label with name
    /// and value, a fill relative to the top value shown, and a bar color. Slots past the list's
    /// end are blanked.
    /// </summary>
    private void UpdateCanvas()
    {
        if (activeGroup == GraphGroup.None)
        {
            return;
        }

        //Render graph images and text
        if (activeGroup == GraphGroup.Area)
        {
            if (activeGraph == GraphType.TotalMax)
            {
                graphTitle.text = "Size";

                // Bars are scaled against the first entry, the largest, so the top bar fills fully
                // and, for example, 20 against 80 fills a quarter.
                float biggestArea = totalArea10.Count > 0 ? totalArea10[0].maxArea : 0;
                for (int i = 0; i < 10; ++i)
                {
                    //We have a area record for the nation on this place
                    TextMeshProUGUI buttonText = barImages[i].GetComponentInChildren<TextMeshProUGUI>();
                    if (i < totalArea10.Count)
                    {
                        buttonText.text = totalArea10[i].name + " (" + totalArea10[i].maxArea + ")";
                        // White text for destroyed nations, whose bars are drawn black in this
                        // view.
                        buttonText.color = totalArea10[i].destroyed ? Color.white : Color.black;
                        barImages[i].fillAmount = totalArea10[i].maxArea / biggestArea;
                        barImages[i].color = totalArea10[i].destroyed ? Color.black : totalArea10[i].color;
                    }
                    //We don't have records yet
                    else
                    {
                        // Unused slots get no text and zero fill; their color is left as it was.
                        barImages[i].GetComponentInChildren<TextMeshProUGUI>().text = "";
                        barImages[i].fillAmount = 0;
                    }
                }
            }
            else if (activeGraph == GraphType.Max)
            {
                graphTitle.text = "Size";

                float biggestArea = area10.Count > 0 ? area10[0].area : 0;
                for (int i = 0; i < 10; ++i)
                {
                    //We have a area record for the nation on this place
                    TextMeshProUGUI buttonText = barImages[i].GetComponentInChildren<TextMeshProUGUI>();
                    if (i < area10.Count)
                    {
                        buttonText.text = area10[i].name + " (" + area10[i].area + ")";
                        buttonText.color = area10[i].destroyed ? Color.white : Color.black;
                        barImages[i].fillAmount = area10[i].area / biggestArea;
                        barImages[i].color = area10[i].color;
                    }
                    //We don't have records yet
                    else
                    {
                        barImages[i].GetComponentInChildren<TextMeshProUGUI>().text = "";
                        barImages[i].fillAmount = 0;
                    }
                }
            }
            else
            {
                graphTitle.text = "Size";

                // Index of the largest among the ten smallest, used as the scale. Example: 15
                // nations give 15 - 10 = 5; 4 nations give 0, the largest overall.
                int minimumIndex = (area10.Count) - Mathf.Min(area10.Count, 10);
                float biggestArea = area10.Count > 0 ? area10[minimumIndex].area : 0;
                // i runs from 1 to 10 so that slot i - 1 shows area10[Count - i]: slot 0 is the
                // smallest nation, slot 1 the next, and so on upward.
                for (int i = 1; i < 11; ++i)
                {
                    //We have a area record for the nation on this place
                    TextMeshProUGUI buttonText = barImages[i - 1].GetComponentInChildren<TextMeshProUGUI>();
                    // Same as i <= area10.Count, meaning the slots that have a nation.
                    if (i < area10.Count + 1)
                    {
                        buttonText.text = area10[area10.Count - i].name + " (" + Mathf.Round(area10[area10.Count - i].area) + ")";
                        buttonText.color = area10[area10.Count - i].destroyed ? Color.white : Color.black;
                        barImages[i - 1].fillAmount = area10[area10.Count - i].area / biggestArea;
                        barImages[i - 1].color = area10[area10.Count - i].color;
                    }
                    //We don't have records yet
                    else
                    {
                        barImages[i - 1].GetComponentInChildren<TextMeshProUGUI>().text = "";
                        barImages[i - 1].fillAmount = 0;
                    }
                }
            }
        }
        else
        {
            if (activeGraph == GraphType.TotalMax)
            {
                graphTitle.text = "Age";

                // Scaled against the oldest entry on the all-time list.
                float biggestAge = totalAge10.Count > 0 ? totalAge10[0].getAge() : 0;
                for (int i = 0; i < 10; ++i)
                {
                    //We have a age record for the nation on this place
                    TextMeshProUGUI buttonText = barImages[i].GetComponentInChildren<TextMeshProUGUI>();
                    if (i < totalAge10.Count)
                    {
                        buttonText.text = totalAge10[i].name + " (" + Mathf.Round(totalAge10[i].getAge()) + ")";
                        buttonText.color = totalAge10[i].destroyed ? Color.white : Color.black;
                        barImages[i].fillAmount = totalAge10[i].getAge() / biggestAge;
                        barImages[i].color = totalAge10[i].destroyed ? Color.black : totalAge10[i].color;
                    }
                    //We don't have records yet
                    else
                    {
                        barImages[i].GetComponentInChildren<TextMeshProUGUI>().text = "";
                        barImages[i].fillAmount = 0;
                    }
                }
            }
            else if (activeGraph == GraphType.Max)
            {
                graphTitle.text = "Age";

                float biggestAge = age10.Count > 0 ? age10[0].getAge() : 0;
                for (int i = 0; i < 10; ++i)
                {
                    //We have a age record for the nation on this place
                    TextMeshProUGUI buttonText = barImages[i].GetComponentInChildren<TextMeshProUGUI>();
                    if (i < age10.Count)
                    {
                        buttonText.text = age10[i].name + " (" + Mathf.Round(age10[i].getAge()) + ")";
                        buttonText.color = age10[i].destroyed ? Color.white : Color.black;
                        barImages[i].fillAmount = age10[i].getAge() / biggestAge;
                        barImages[i].color = age10[i].color;
                    }
                    //We don't have records yet
                    else
                    {
                        barImages[i].GetComponentInChildren<TextMeshProUGUI>().text = "";
                        barImages[i].fillAmount = 0;
                    }
                }
            }
            else
            {
                graphTitle.text = "Age";

                // Same choice of scale as the area Min view, by age.
                int minimumIndex = (age10.Count) - Mathf.Min(age10.Count, 10);
                float biggestAge = age10.Count > 0 ? age10[minimumIndex].getAge() : 0;
                for (int i = 1; i < 11; ++i)
                {
                    //We have a age record for the nation on this place
                    TextMeshProUGUI buttonText = barImages[i - 1].GetComponentInChildren<TextMeshProUGUI>();
                    if (i < age10.Count + 1)
                    {
                        buttonText.text = age10[age10.Count - i].name + " (" + Mathf.Round(age10[age10.Count - i].getAge()) + ")";
                        buttonText.color = age10[age10.Count - i].destroyed ? Color.white : Color.black;
                        barImages[i - 1].fillAmount = age10[age10.Count - i].getAge() / biggestAge;
                        barImages[i - 1].color = age10[age10.Count - i].color;
                    }
                    //We don't have records yet
                    else
                    {
                        barImages[i - 1].GetComponentInChildren<TextMeshProUGUI>().text = "";
                        barImages[i - 1].fillAmount = 0;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Maps a bar slot back to the nation drawn there, using the same index rules as UpdateCanvas;
    /// slots past a list's end do nothing.
    /// </summary>
    private void ClickBar(int index)
    {
        SoundManager.Instance.PlaySmallButtonClick();

        if (activeGroup == GraphGroup.Area)
        {
            if (activeGraph == GraphType.Max)
            {
                if (index < area10.Count)
                {
                    ActionService.FocusNation(area10[index]);
                }
            }
            else if (activeGraph == GraphType.Min)
            {
                if (index < area10.Count)
                {
                    // Min bars are drawn from the end of area10, so slot 0 is the last entry; for
                    // example, index 2 in a list of 15 is entry 12.
                    ActionService.FocusNation(area10[area10.Count - 1 - index]);
                }
            }
            else
            {
                if (index < totalArea10.Count)
                {
                    ActionService.FocusNation(totalArea10[index]);
                }
            }
        }
        else
        {
            // Any group other than Area uses the age lists, matching UpdateCanvas.
            if (activeGraph == GraphType.Max)
            {
                if (index < age10.Count)
                {
                    ActionService.FocusNation(age10[index]);
                }
            }
            else if (activeGraph == GraphType.Min)
            {
                if (index < age10.Count)
                {
                    // Reversed the same way as the area Min case.
                    ActionService.FocusNation(age10[age10.Count - 1 - index]);
                }
            }
            else
            {
                if (index < totalAge10.Count)
                {
                    ActionService.FocusNation(totalAge10[index]);
                }
            }
        }
    }
}
