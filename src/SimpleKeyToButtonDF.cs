/*
 * Drives the sibling dfButton from a named input button, forwarding each press and release to it
 * as a mouse event every frame.
 */
using UnityEngine;

/// <summary>
/// this script is created in order to simulate clicks when certain actions were requested from hardware component
/// </summary>
public class SimpleKeyToButtonDF : MonoBehaviour
{
    public string keyControlName = "Fire1";
    public bool sendClick;

    private dfButton _button;

    private dfMouseEventArgs _eventsArgs;

    void Start()
    {
        _button = GetComponent<dfButton>();
        // Without a dfButton the script disables itself, so Update never touches a null button.
        if (_button == null)
        {
            Debug.LogWarning("dfButton component is expected for SimpleKeyToButtonDF script on  " + gameObject.name);
            this.enabled = false;
            return;
        }

        // One args object is built here and reused for every forwarded event.
        _eventsArgs = new dfMouseEventArgs(_button);
    }

    void Update()
    {
        GetInputs();
    }

    private void GetInputs()
    {
        if (Input.GetButtonDown(keyControlName))
        {
            _button.OnMouseDown(_eventsArgs);
        }

        if (Input.GetButtonUp(keyControlName))
        {
            _button.OnMouseUp(_eventsArgs);
        }

        // On release the button gets OnMouseUp first, then OnClick when sendClick is set.
        if (Input.GetButtonUp(keyControlName) && sendClick)
        {
            _button.OnClick(_eventsArgs);
        }
    }
}
