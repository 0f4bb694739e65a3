using UnityEngine;

/// <summary>
/// THis class is used to spawn necessary gui element in floating gui node.
/// Created for in-game gui elements, which could be spawned and start floating together with object they are bound. This component is attached to object "guiNode" in spawned game object.
/// </summary>
public class SpawnFloatingGUIObject : MonoBehaviour
{

    public enum GUIType {NGUI, DFGUI};

    public GUIType guiType = GUIType.DFGUI;

    public GameObject _floatingGUIElement;

    public string _floatingText;

    private GameObject instancedElement;

    public string _targetPanelName = "Panel";

	// Use this for initialization
	void Start () {
        // Without a prefab there is nothing to spawn, so the component disables itself.
        if (_floatingGUIElement == null)
        {
            this.enabled = false;
            return;
        }
        
        InstantiateFloatingElement();
        ApplyTextToLabel(_floatingText);
	}


    /// <summary>
    /// Only the DFGUI type instantiates; for NGUI instancedElement stays null, and later steps find
    /// no script or label.
    /// </summary>
    private void InstantiateFloatingElement()
    {
        if (guiType == GUIType.DFGUI)
        {
            // The panel is looked up by name and must exist, or setting the parent fails.
            GameObject targetPanel = GameObject.Find(_targetPanelName);
            instancedElement = Instantiate(_floatingGUIElement, Vector3.zero, Quaternion.identity) as GameObject;
            instancedElement.transform.parent = targetPanel.transform;
        }

        AssignTargetToGUIElement(instancedElement);
    }


    private void AssignTargetToGUIElement(GameObject instancedElement)
    {
        FloatingGUIObject script = null;

        if (instancedElement != null)
        {
            script = instancedElement.GetComponent<FloatingGUIObject>();
        }

        if (script != null)
        {
            // Init runs before SetTargetObject. If the prefab has no target, Init disables the
            // script, SetTargetObject re-enables it, and LateUpdate fills in the cameras.
            script.Init();
            script.SetTargetObject(gameObject);
        }
    }

    private void ApplyTextToLabel(string text)
    {
        if (guiType == GUIType.DFGUI)
        {
            ApplyTextToLabelDFGUI(text);
        }

        if (guiType == GUIType.NGUI)
        {
            ApplyTextToLabelNGUI(text);
        }
    }

    private void ApplyTextToLabelNGUI(string text)
    {
    }

    private void ApplyTextToLabelDFGUI(string text)
    {
        dfLabel label = null;

        if (_floatingGUIElement != null)
        {
            // The label is expected on the root of the spawned element.
            label = instancedElement.GetComponent<dfLabel>();
        }

        if (label != null)
        {
            label.Text = text;
        }
    }
}
