/*
 * Copies the sibling dfButton's text once at Awake; text stays null when there is no button.
 */
using UnityEngine;

public class ButtonTextCache : MonoBehaviour {
    private void Awake() {
        dfButton button = GetComponent<dfButton>();
        if (button != null) {
            text = button.Text;
        }
    }

    public string text { get; private set; }
}
