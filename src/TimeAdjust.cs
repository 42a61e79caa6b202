/*
 * Steps the game speed up or down by 0.5 with two buttons and keeps it between 0.5 and 2. It shows
 * the speed and applies it to Time.timeScale unless the game is paused.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TimeAdjust : MonoBehaviour
{
    [SerializeField]
    private Button slower;
    [SerializeField]
    private Button faster;
    [SerializeField]
    private TextMeshProUGUI speedText;

    void OnEnable()
    {
        // Added on enable and removed on disable, so each enabled period holds one listener per
        // button.
        slower.onClick.AddListener(delegate { AdjustGameSpeed(-0.5f); });
        faster.onClick.AddListener(delegate { AdjustGameSpeed(0.5f); });
    }

    void OnDisable()
    {
        slower.onClick.RemoveAllListeners();
        faster.onClick.RemoveAllListeners();
    }

    private void AdjustGameSpeed(float change)
    {
        SoundManager.Instance.PlaySmallButtonClick();

        // Example: from 1.5, faster gives 2; pressing again gives 2.5, clamped to 2, and the
        // faster button is turned off below.
        Settings.gameSpeed = Mathf.Clamp(Settings.gameSpeed + change, 0.5f, 2f);
        speedText.text = "Speed: " + (Mathf.Round(Settings.gameSpeed * 10) / 10) + "x";

        // While paused, only the setting changes and Time.timeScale is left alone.
        if (!Settings.gamePaused)
        {
            Time.timeScale = Settings.gameSpeed;
        }

        slower.interactable = Settings.gameSpeed > 0.5f;
        faster.interactable = Settings.gameSpeed < 2f;
    }

}
