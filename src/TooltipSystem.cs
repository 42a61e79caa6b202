/*
 * Keeps one static reference to the scene's tooltip holder so any code can show or hide its
 * tooltip through static calls. Awake sets the reference and hides the tooltip, so Show and Hide
 * need Awake to have run first.
 */
using UnityEngine;

public class TooltipSystem : MonoBehaviour
{
    private static TooltipSystem current;

    public Tooltip tooltip;

    void Awake()
    {
        // A later instance's Awake replaces this reference.
        current = this;
        current.tooltip.gameObject.SetActive(false);
    }

    public static void Show(string content, string header = "")
    {
        current.tooltip.SetText(content, header);
        current.tooltip.gameObject.SetActive(true);
    }

    public static void Hide()
    {
        current.tooltip.gameObject.SetActive(false);
    }
}
