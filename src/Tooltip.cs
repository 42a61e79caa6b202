using TMPro;
using UnityEngine;

/// <summary>
/// The shared tooltip that TooltipSystem shows: a header text over a content text.
/// </summary>
public class Tooltip : MonoBehaviour
{
    public TextMeshProUGUI headerField;
    public TextMeshProUGUI contentField;

    /// <summary>
    /// The header is shown only when one is given.
    /// </summary>
    public void SetText(string content, string header = "")
    {
        headerField.gameObject.SetActive(!string.IsNullOrEmpty(header));
        headerField.text = header;
        contentField.text = content;
    }
}
