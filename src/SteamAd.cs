/*
 * Runs a store-page button with a hover panel that is visible only while the pointer is over this
 * object. On enable it moves its parent to a position that depends on the platform. It also adds a
 * click handler that opens the page, through a browser-side function on WebGL and
 * Application.OpenURL elsewhere. Disabling removes all listeners, so enabling again does not stack
 * handlers.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Runtime.InteropServices;

public class SteamAd : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {

    [SerializeField] private Button steamButton = null;
    [SerializeField] private GameObject steamInfo = null;

    /// <summary>
    /// Hides the info panel on every enable, so it never stays open from an earlier hover.
    /// </summary>
    private void OnEnable() {
        steamInfo.SetActive(false);

        if (Application.platform == RuntimePlatform.WebGLPlayer) {
            transform.parent.GetComponent<RectTransform>().anchoredPosition = new Vector2(-285, 170);
            steamButton.onClick.AddListener(() => {
                OpenURLInExternalWindow("https://store.steampowered.com/app/2186320/Ages_of_Conflict_World_War_Simulator/");

            });
        } else {
            transform.parent.GetComponent<RectTransform>().anchoredPosition = new Vector2(-450, 170);
            steamButton.onClick.AddListener(() => {
                Application.OpenURL("https://store.steampowered.com/app/2186320/Ages_of_Conflict_World_War_Simulator/");

            });
        }
    }

    private void OnDisable() {
        steamButton.onClick.RemoveAllListeners();
    }

    /// <summary>
    /// On WebGL, "__Internal" binds to a JavaScript function linked into the build; this is called
    /// only on that platform.
    /// </summary>
    [DllImport("__Internal", EntryPoint = "OpenURLInExternalWindow")]
    private static extern void OpenURLInExternalWindow(string url);

    public void OnPointerEnter(PointerEventData eventData) {
        steamInfo.SetActive(true);
    }

    public void OnPointerExit(PointerEventData eventData) {
        steamInfo.SetActive(false);
    }
}
