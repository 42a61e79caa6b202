using UnityEngine;
using UnityEngine.UI;

public class FPSCounter : MonoBehaviour
{
    private float time;
    private readonly float pollingTime = 1f;
    private int frameCount;
    private Text fpsText;

    // Start is called before the first frame update
    void Start()
    {
        fpsText = GetComponent<Text>();
    }

    // Update is called once per frame
    void Update()
    {
        // Unscaled time keeps the reading right when the time scale changes.
        time += Time.unscaledDeltaTime;

        frameCount++;
        if (time >= pollingTime)
        {
            // For example, 61 frames over 1.02 s shows 60 fps.
            int frameRate = Mathf.RoundToInt(frameCount / time);
            fpsText.text = frameRate.ToString() + " fps";

            time -= pollingTime;
            frameCount = 0;
        }
    }
}
