/*
 * These tests drive the popups through the ScreenKit helpers. Each test calls Profile() to get a
 * fresh world and profile, opens a popup through PopUps, and runs engine frames. Open, Text and
 * Answer then read or tap the "(Clone)" instances of the "Popups/..." prefabs. Options are checked
 * twice: as saved to PlayerPrefs, and as applied again by a LoadOptions object after a level load.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using ZenriRo.WarOfPlanes;
using static ScreenKit;

// Popups (PopUps, PopUpWindow over the "Popups/..." prefabs), the options window and the saved
// options applied by the next scene's LoadOptions, the rate prompt, and the localized texts.
public class PopupTests
{
    [Fact]
    public void TimedInfoPopupShowsTextUnderTheRootAndClosesItself()
    {
        Profile();
        bool ok = false;
        // If frames last the 0.05 s that ProfileTests.Advance restores, then 35 frames are 1.75 s,
        // short of the 2 s limit, so the popup is still open. Ten more frames make 2.25 s, and by
        // then it has closed itself.
        PopUps.InfoMsgBoxTimed("hi", s => ok = true, 2);
        Assert.Equal("hi", Text("InfoPopup"));
        // The popup must be parented under the bare "UI Root" that Profile builds, not left loose
        // in the scene.
        Assert.Same(GameObject.Find("UI Root").transform, Open("InfoPopup")[0].transform.parent);
        EngineHost.RunFrames(35);
        Assert.Single(Open("InfoPopup"));
        EngineHost.RunFrames(10);
        Assert.Empty(Open("InfoPopup"));
        // Closing on the timer does not call the answer callback.
        Assert.False(ok);
    }

    [Fact]
    public void TextPopupThatRequiresInputKeepsOKUntilSomethingIsTyped()
    {
        Profile();
        string entered = null;
        PopUps.InputStringMsgBox(LocalizationUtil.Localize("#input_name_promt"), s => entered = s, null, true);
        // World selects English, so the localized prompt comes from the English table.
        Assert.Equal("Enter your name", Text("EnterTextPopup"));
        // OK with the textbox still empty is refused, and the popup stays up.
        Answer("EnterTextPopup");
        Assert.Single(Open("EnterTextPopup"));
        Open("EnterTextPopup")[0].textInput.Text = "Ace";
        Answer("EnterTextPopup");
        Assert.Equal("Ace", entered);
        Assert.Empty(Open("EnterTextPopup"));
        // Cancel needs no input.
        bool cancelled = false;
        PopUps.InputStringMsgBox(LocalizationUtil.Localize("#input_name_promt"), s => entered = s, () => cancelled = true, true);
        // Cancel closes the popup and calls the cancel callback even when no text was typed.
        Answer("EnterTextPopup", ok: false);
        Assert.True(cancelled);
        Assert.Empty(Open("EnterTextPopup"));
    }

    [Fact]
    public void OptionsAreToggledSavedAndAppliedByTheNextScene()
    {
        Profile();
        PopUps.OptionsWindow();
        // A frame lets the window come up before it is looked for.
        EngineHost.RunFrame();
        OptionsWindow options = Object.FindObjectOfType(typeof(OptionsWindow)) as OptionsWindow;
        Assert.True(options.musicCheckBox.IsChecked);
        // One click each turns music and notifications off. Music is saved at once as MusicOn = 0.
        options.musicCheckBox.DoClick();
        options.notificationsCheckBox.DoClick();
        Assert.True(SoundManager.IsMusicMuted());
        Assert.False(LocalNotificationsManager.hostEnabled);
        Assert.Equal(0, PlayerPrefs.GetInt("MusicOn"));
        Assert.False(options.gamepadInfoLabel.IsVisible);
        // Reopened, it shows the saved options and saves nothing over them.
        Answer("OptionsPopup");
        PopUps.OptionsWindow();
        EngineHost.RunFrame();
        options = Open("OptionsPopup").Single().GetComponent<OptionsWindow>();
        Assert.False(options.musicCheckBox.IsChecked);
        Assert.True(options.soundCheckBox.IsChecked);
        Assert.Equal(0, PlayerPrefs.GetInt("MusicOn"));

        SoundManager.HostReset();
        LocalNotificationsManager.HostReset();
        // The "Locale" preference is what LoadOptions is expected to turn into dfLanguageCode.RU.
        PlayerPrefs.SetString("Locale", "Russian");
        Application.LoadLevel("LoadingScreen");
        EngineHost.RunFrame();
        // LoadOptions is added after the level has loaded. It needs one frame before the mute and
        // language settings show.
        new GameObject("Options").AddComponent<LoadOptions>();
        EngineHost.RunFrame();
        Assert.True(SoundManager.IsMusicMuted());
        Assert.False(SoundManager.IsSFXMuted());
        Assert.False(LocalNotificationsManager.hostEnabled);
        Assert.Equal(dfLanguageCode.RU, UIGlobals.currentLocalizationCode);
    }

    [Fact]
    public void TextsFollowTheChosenLanguageAndUnknownKeysShowThemselves()
    {
        Profile();
        Assert.Equal("Loading...", LocalizationUtil.Localize("#loading"));
        // A key missing from the table comes back unchanged.
        Assert.Equal("#no_such_key", LocalizationUtil.Localize("#no_such_key"));
        UIGlobals.SetSupportedLocalization("Russian");
        Application.LoadLevel("LoadingScreen");
        EngineHost.RunFrame();
        // A new root carrying the language table is built after the load, so the next lookup goes
        // through the table under the Russian setting.
        Root(new GameObject("UI Root"));
        Assert.Equal("Загрузка...", LocalizationUtil.Localize("#loading"));
    }

    [Fact]
    public void RatePromptOpensTheStoreOnceAndNeverShowsAgain()
    {
        Profile();
        PopUps.RateMePopup(null, null);
        EngineHost.RunFrame();
        // ScreenKit wires RateMeUtil's rateButton to this popup's okButton. Pressing it stores
        // RateMeFinished = 1.
        Open("RateMePopup")[0].okButton.DoMouseDown();
        Assert.Equal(1, PlayerPrefs.GetInt("RateMeFinished"));
        Answer("RateMePopup");
        // Once that flag is set, a further request shows no popup at all.
        PopUps.RateMePopup(null, null);
        EngineHost.RunFrame();
        Assert.Empty(Open("RateMePopup"));
    }
}
