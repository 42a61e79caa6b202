/*
 * Fills a popup showing up to three pieces of text around two nation swatches and tints its
 * background. Clicks on either nation pass that nation to ActionService, and the popup removes
 * itself after twenty seconds.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TextPopup : MonoBehaviour
{
    private Nation nation1;
    private Nation nation2;
    /// <summary>
    /// Remaining lifetime, counted down in Update with scaled time.
    /// </summary>
    private float timer = 20f;

    /// <summary>
    /// Child order is fixed: 0 text1, 1 nation1 swatch, 2 text2, 3 nation2 swatch, 4 text3. A null
    /// nation gives a black swatch with no name, and the background takes the given color at half
    /// opacity.
    /// </summary>
    public void Init(Color color, Nation nation1, Nation nation2 = null, string text1 = "", string text2 = "", string text3 = "")
    {
        this.nation1 = nation1;
        this.nation2 = nation2;
        transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = text1;
        transform.GetChild(1).GetComponent<Image>().color = nation1 != null ? nation1.color : Color.black;
        transform.GetChild(1).GetComponentInChildren<TextMeshProUGUI>().text = nation1 != null ? nation1.name : "";
        transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = text2;
        transform.GetChild(3).GetComponent<Image>().color = nation2 != null ? nation2.color : Color.black;
        transform.GetChild(3).GetComponentInChildren<TextMeshProUGUI>().text = nation2 != null ? nation2.name : "";
        transform.GetChild(4).GetComponent<TextMeshProUGUI>().text = text3;
        GetComponent<Image>().color = new Color(color.r, color.g, color.b, 0.5f);
    }

    private void Update()
    {
        timer -= Time.deltaTime;
        if (timer < 0)
        {
            Destroy(gameObject);
        }
    }

    public void ClickNation1()
    {
        SoundManager.Instance.PlaySmallButtonClick();
        ActionService.TextPopupClicked(nation1);
    }

    public void ClickNation2()
    {
        SoundManager.Instance.PlaySmallButtonClick();
        // nation2 may be null when Init got none, and it is passed on as it is.
        ActionService.TextPopupClicked(nation2);
    }
}
