using UnityEngine;
using UnityEngine.UI;

public class MapDeleteButton : MonoBehaviour {

    private Button self;

    // Start is called before the first frame update
    void Start() {
        self = GetComponent<Button>();
    }

    // Update is called once per frame
    void Update() {
        // Clickable only while its entry is scaled to 0.9 or more; MainMenu creates entries at
        // 0.5.
        if (transform.parent.localScale.x < .9f) {
            self.interactable = false;
        } else {
            self.interactable = true;
        }
    }
}
