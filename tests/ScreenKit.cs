using System;
using System.IO;
using System.Linq;
using UnityEngine;
using ZenriRo.WarOfPlanes;

/// <summary>
/// Shared setup of the screen tests: a fresh data folder, the services' stand-ins reset, the popup
/// prefabs (Resources "Popups/...", "ListElements/...") and each screen's scene built as the assets
/// hold them, the GUI roots carrying the shipped language table.
/// </summary>
public static class ScreenKit
{
    /// <summary>A fresh world and profile on the bundled configs, with a bare "UI Root".</summary>
    public static void Profile()
    {
        World();
        Env.OnStartInit(new Env.InitParams());
        Root(new GameObject("UI Root"));
    }

    /// <summary>Starts the game as the first scene does (a Boot object) and returns the shop's root.</summary>
    public static GameObject Boot()
    {
        World();
        new GameObject("Boot").AddComponent<Boot>();
        return Shown("Planes_Shop_UI");
    }

    /// <summary>Runs frames until the level is loaded and returns the root of its GUI.</summary>
    public static GameObject Shown(string level)
    {
        EngineHost.RunUntil(() => Application.loadedLevelName == level, 20);
        EngineHost.RunFrame();
        return UnityEngine.Object.FindObjectsOfType(typeof(LocalizationUtil)).Cast<LocalizationUtil>().Single().gameObject;
    }

    public static void World()
    {
        // A game mode left by an earlier test stops with the world.
        Env.game.ClearGameMode();
        Env.game.ResetStartParams();
        EngineHost.Reset();
        EngineHost.persistentDataPath = Path.Combine(Path.GetTempPath(), "screens-" + Guid.NewGuid());
        BankWindowController.bankCompromised = false;
        UIGlobals.SetSupportedLocalization("English");
        Popups();
        EngineHost.onLevelLoaded = level =>
        {
            if (level == "Planes_Shop_UI") Shop();
            if (level == "AchievementsUI") Root(ScreenBuilder.Build(Env.gui.achievements));
            if (level == "Game_Mode_Selection_UI") Root(ScreenBuilder.Build(Env.gui.missionSelect));
        };
    }

    /// <summary>A GUI root's language manager with the shipped table, loaded by its LocalizationUtil.</summary>
    public static GameObject Root(GameObject root)
    {
        if (root.GetComponent<dfGUIManager>() == null) root.AddComponent<dfGUIManager>();
        root.AddComponent<dfLanguageManager>().DataFile = Resources.Load<TextAsset>("Localization/Strings");
        root.AddComponent<LocalizationUtil>();
        return root;
    }

    /// <summary>The shop scene: the bound controls and those the shop finds by name.</summary>
    public static GameObject Shop()
    {
        GameObject root = Root(ScreenBuilder.Build(Env.gui.shop));
        foreach (string name in "PlaneSelectPanel UpgradesPanel PlaneInfoPanel ConsumablesPanel MultPanel".Split(' '))
            Add<dfPanel>(root, name);
        foreach (string name in ("NameLabel LevelValLabel RankLabel HCValLabel SCValLabel ActionTimeLabel PlaneStateLabel PlaneActionPriceLabel " +
                                 "PlaneNameLabel TierValLabel PlaneLevelValLabel HealthValLabel ControlValLabel GunsValLabel BombsValLabel MultValLabel").Split(' '))
            Add<dfLabel>(root, name);
        foreach (string name in "ActionIconSprite ActionProgress MoneyIconSprite PlaneClassSprite".Split(' '))
            Add<dfSprite>(root, name);
        Add<dfProgressBar>(root, "LevelProgressBar");
        for (int i = 0; i < 5; i++)
        {
            dfPanel row = Add<dfPanel>(root.transform.Find("UpgradesPanel").gameObject, "UpgradeListElemnt" + i);
            UpgradeListElemntEvents slot = row.gameObject.AddComponent<UpgradeListElemntEvents>();
            slot.upgradeTypeSprite = Add<dfSprite>(row.gameObject, "Icon");
            slot.upgradePriceInfoPanel = Add<dfPanel>(row.gameObject, "PriceInfo");
            slot.upgradeNameLabel = Add<dfLabel>(row.gameObject, "Name");
            slot.upgradePriceLabel = Add<dfLabel>(row.gameObject, "Price");
            slot.upgradeTimeLabel = Add<dfLabel>(row.gameObject, "Time");
            slot.upgradeApplyButton = Add<dfButton>(row.gameObject, "Apply");
        }
        return root;
    }

    /// <summary>The popup prefabs, the achievement row and the sparks effect, as the assets hold them.</summary>
    public static void Popups()
    {
        foreach (string name in "YesNoPopup HCConvertPopup InfoPopup EnterTextPopup WaitingPopup LevelUpPopup TutorialPopup".Split(' '))
            Popup(name);
        Popup("WaitingPopup").maxShowTime = 3;
        Popup("EnterTextPopup").textInput = Add<dfTextbox>(Prefab("EnterTextPopup"), "Input");

        PopUpWindow rate = Popup("RateMePopup");
        RateMeUtil rateMe = rate.gameObject.AddComponent<RateMeUtil>();
        rateMe.rateButton = rate.okButton;
        rateMe.rootPanel = rate.gameObject;
        rateMe.androidURL = "market://details";

        OptionsWindow options = Popup("OptionsPopup").gameObject.AddComponent<OptionsWindow>();
        options.musicCheckBox = Add<dfCheckbox>(options.gameObject, "Music");
        options.soundCheckBox = Add<dfCheckbox>(options.gameObject, "Sound");
        options.notificationsCheckBox = Add<dfCheckbox>(options.gameObject, "Notifications");
        options.gamepadInfoLabel = Add<dfLabel>(options.gameObject, "Gamepad");

        BankWindowController bank = Popup("BankPopup").gameObject.AddComponent<BankWindowController>();
        bank.hc_SlotsScroll = Add<dfScrollPanel>(bank.gameObject, "Slots");
        bank.totalHCLabel = Add<dfLabel>(bank.gameObject, "TotalHC");
        bank.totalSCLabel = Add<dfLabel>(bank.gameObject, "TotalSC");
        bank.offerwallButton = Add<dfButton>(bank.gameObject, "Offerwall");
        bank.videoAdsButton = Add<dfButton>(bank.gameObject, "Video");
        for (int i = 0; i < 6; i++)
        {
            BankElementController slot = Add<dfPanel>(bank.hc_SlotsScroll.gameObject, "Slot" + i).gameObject.AddComponent<BankElementController>();
            slot.index = i;
            slot.priceLabel = Add<dfLabel>(slot.gameObject, "Price");
            slot.amountLabel = Add<dfLabel>(slot.gameObject, "Amount");
            slot.additionalAmountLabel = Add<dfLabel>(slot.gameObject, "Additional");
            slot.discountLabel = Add<dfLabel>(slot.gameObject, "Discount");
            slot.discountBadgeSprite = Add<dfSprite>(slot.gameObject, "DiscountBadge");
            slot.hotBadgeSprite = Add<dfSprite>(slot.gameObject, "HotBadge");
            slot.buyButton = Add<dfButton>(slot.gameObject, "Buy");
        }

        GameObject row = new GameObject("AchievementListElement");
        AchievementListElementUI element = row.AddComponent<AchievementListElementUI>();
        row.AddComponent<dfPanel>();
        element.descriptionLabel = Add<dfLabel>(row, "Description");
        element.achievementSprite = Add<dfSprite>(row, "Icon");
        element.claimButton = Add<dfButton>(row, "Claim");
        element.achievementProgress = Add<dfProgressBar>(row, "Progress");
        element.hcAmountLabel = Add<dfLabel>(row, "Reward");
        element.hcIconSprite = Add<dfSprite>(row, "RewardIcon");
        element.finishedLabel = Add<dfLabel>(row, "Finished");
        EngineHost.RegisterResource("ListElements/AchievementListElement", row);
        EngineHost.RegisterResource("FX/UI/Sparks_FX", new GameObject("Sparks_FX"));
    }

    static GameObject Prefab(string name)
    {
        return (GameObject)Resources.Load("Popups/" + name);
    }

    /// <summary>The popup prefab of that name, built (panel, OK/cancel buttons, text) on first use.</summary>
    public static PopUpWindow Popup(string name)
    {
        if (Prefab(name) != null) return Prefab(name).GetComponent<PopUpWindow>();
        GameObject go = new GameObject(name);
        go.AddComponent<dfPanel>();
        PopUpWindow window = go.AddComponent<PopUpWindow>();
        window.rootObject = go;
        window.okButton = Add<dfButton>(go, "OkButton");
        window.nokButton = Add<dfButton>(go, "CancelButton");
        window.textLabel = Add<dfLabel>(go, "TextLabel");
        EngineHost.RegisterResource("Popups/" + name, go);
        return window;
    }

    static T Add<T>(GameObject parent, string name) where T : Component
    {
        Transform at = parent.transform.Find(name);
        if (at == null)
        {
            at = new GameObject(name).transform;
            at.parent = parent.transform;
        }
        return at.GetComponent<T>() ?? at.gameObject.AddComponent<T>();
    }

    // ---- reading and using what is shown ----

    /// <summary>The open popups made from that prefab, oldest first.</summary>
    public static PopUpWindow[] Open(string name)
    {
        return UnityEngine.Object.FindObjectsOfType(typeof(PopUpWindow)).Cast<PopUpWindow>()
            .Where(w => w.gameObject.name == name + "(Clone)").ToArray();
    }

    /// <summary>The text of the one open popup made from that prefab.</summary>
    public static string Text(string name)
    {
        return Open(name).Single().textLabel.Text;
    }

    /// <summary>Taps OK (or cancel) on the newest popup of that prefab once it is up, and runs the frame.</summary>
    public static void Answer(string name, bool ok = true)
    {
        EngineHost.RunFrame();
        PopUpWindow window = Open(name).Last();
        (ok ? window.okButton : window.nokButton).DoClick();
        EngineHost.RunFrame();
    }

    public static T Find<T>(GameObject root, string name) where T : Component
    {
        return ScreenBuilder.Find<T>(root, name);
    }

    public static string Label(GameObject root, string name)
    {
        return Find<dfLabel>(root, name).Text;
    }

    /// <summary>A tap on the named control, then a frame.</summary>
    public static void Tap(GameObject root, string name)
    {
        if (!Find<dfControl>(root, name).DoClick()) throw new InvalidOperationException(name + " can't be tapped");
        EngineHost.RunFrame();
    }
}
