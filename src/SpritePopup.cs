/*
 * Destroys its own game object when PopupEnd is called.
 */
using UnityEngine;

public class SpritePopup : MonoBehaviour
{
    public void PopupEnd() {
        Destroy(gameObject);
    }
}
