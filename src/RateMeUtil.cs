/*
 * Shows a rate prompt until the player rates. Pressing the button opens the store link and stores
 * a PlayerPrefs flag, and the panel is destroyed whenever that flag is found at Start or on a
 * visibility change.
 */
using UnityEngine;

public class RateMeUtil : MonoBehaviour
{
    public string androidURL;
    public string iosURL;
    public string testURL;

    public dfButton rateButton;
    public GameObject rootPanel;

    private string _rateMeKey = "RateMeFinished";

    void Start()
    {
        SubscribeToEvents();

        CloseIfAlreadyRated();
    }

    void OnDestroy()
    {
        UnSubscribeFromEvents();
    }

    private void SubscribeToEvents()
    {
        rateButton.MouseDown += OnRateMeMouseDown;
    }

    private void UnSubscribeFromEvents()
    {
        rateButton.MouseDown -= OnRateMeMouseDown;
    }

    void OnPanelIsVisibleChanged(dfControl control, bool value)
    {
        CloseIfAlreadyRated();
    }

    private void CloseIfAlreadyRated()
    {
        if (PlayerPrefs.HasKey(_rateMeKey))
        {
            Destroy(rootPanel);
        }
    }

    private void OnRateMeMouseDown(dfControl control, dfMouseEventArgs mouseEvent)
    {
        Application.OpenURL(androidURL);
        // Only the key's presence is checked, so the stored value does not matter.
        PlayerPrefs.SetInt(_rateMeKey, 1);
    }
}
