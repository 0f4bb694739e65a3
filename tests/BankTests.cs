/*
 * Each test opens the bank from a freshly booted shop holding 10 crystals and 500 SC. It then buys
 * packs by slot number or taps the ad buttons, and checks the crystal balance, the InfoPopup text
 * and the counters kept by the store and ad hosts. Purchases fail unless
 * Unibiller.hostPaidPurchases allows one, and the offer wall and video tests show how their
 * rewards are capped.
 */
using UnityEngine;
using Xunit;
using ZenriRo.WarOfPlanes;
using static ScreenKit;

// The crystal bank (BankWindowController, BankElementController in "Popups/BankPopup"), opened
// from the shop; purchases go to the billing stand-in, whose answers Boot's handlers report; the
// ads (AdsController) credit crystals only when a test makes the ads' stand-ins report a reward.
public class BankTests
{
    static GameObject Bank()
    {
        GameObject shop = Boot();
        Tap(shop, "AddMoneyButton");
        return Open("BankPopup")[0].gameObject;
    }

    static void Buy(GameObject bank, int slot)
    {
        Find<BankElementController>(bank, "Slot" + slot).buyButton.DoClick();
        // One frame lets the purchase's answer reach the InfoPopup before the test reads it.
        EngineHost.RunFrame();
    }

    [Fact]
    public void BankListsTheSixPacksWithStorePricesAndBalances()
    {
        GameObject bank = Bank();
        Assert.Equal("$3.00", Label(bank, "Price"));
        BankElementController pack10 = Find<BankElementController>(bank, "Slot2");
        Assert.Equal("$10.00", pack10.priceLabel.Text);
        Assert.Equal("120", pack10.amountLabel.Text);
        Assert.Equal("20%", pack10.discountLabel.Text);
        // Slot2 holds 120 crystals with a 20% bonus, and 120 × 0.2 = 24, shown as +24.
        Assert.Equal("+24", pack10.additionalAmountLabel.Text);
        Assert.True(pack10.hotBadgeSprite.IsVisible);
        Assert.False(Find<BankElementController>(bank, "Slot0").discountBadgeSprite.IsVisible);
        Assert.Equal("1500", Find<BankElementController>(bank, "Slot5").amountLabel.Text);
        Assert.Equal("10", Label(bank, "TotalHC"));
        Assert.Equal("500", Label(bank, "TotalSC"));
    }

    [Fact]
    public void UnpaidPurchaseShowsTheFailureAndPaidOneCreditsCrystals()
    {
        GameObject bank = Bank();
        Buy(bank, 0);
        Assert.Equal("30 crystals: purchase failed", Text("InfoPopup"));
        Assert.Equal(10, Env.user.hcAmount);
        Answer("InfoPopup");

        Unibiller.hostPaidPurchases = 1;
        Buy(bank, 0);
        Assert.Equal("30 crystals: purchase complete", Text("InfoPopup"));
        // Once paid, the 30-crystal pack raises the balance from 10 to 40, and the header under UI
        // Root shows the new balance at once.
        Assert.Equal(40, Env.user.hcAmount);
        Assert.Equal("40", Label(GameObject.Find("UI Root"), "HCValLabel"));
    }

    [Fact]
    public void CompromisedBankRefusesPurchases()
    {
        GameObject bank = Bank();
        Assert.False(BankWindowController.bankCompromised);
        BankWindowController.bankCompromised = true;
        Unibiller.hostPaidPurchases = 1;
        Buy(bank, 3);
        Assert.Equal(": purchase failed", Text("InfoPopup"));
        Assert.Equal(10, Env.user.hcAmount);
        // The paid purchase allowed above is still unused, so the refusal comes before Unibiller
        // is asked at all.
        Assert.Equal(1, Unibiller.hostPaidPurchases);
    }

    [Fact]
    public void OfferWallPointsAreCreditedCappedAt200()
    {
        GameObject bank = Bank();
        TapjoyPlugin.HostEarnPoints(50);
        Tap(bank, "Offerwall");
        Assert.Equal("You got 50 crystals", Text("InfoPopup"));
        Assert.Equal(60, Env.user.hcAmount);
        Assert.Equal("60", Label(GameObject.Find("UI Root"), "HCValLabel"));
        TapjoyPlugin.HostEarnPoints(300);
        Tap(bank, "Offerwall");
        // The first 50 points give 50 crystals (10 → 60). The next 300 points give only 200 (60 →
        // 260), yet the wall's points drop to 0, so the excess is spent, not kept.
        Assert.Equal(260, Env.user.hcAmount);
        Assert.Equal(0, TapjoyPlugin.hostPoints);
    }

    [Fact]
    public void RewardVideoIsCreditedCappedAt200OrItsAbsenceTold()
    {
        GameObject bank = Bank();
        Tap(bank, "Video");
        Assert.Equal("No video is available now", Text("InfoPopup"));
        // The no-video popup closes by itself within 100 frames, with no answer from the test.
        EngineHost.RunFrames(100);
        Assert.Empty(Open("InfoPopup"));
        AdColony.HostMakeVideoAvailable("crystal", 250);
        Tap(bank, "Video");
        Assert.Equal("You got 200 crystals", Text("InfoPopup"));
        // The 250-crystal video is capped, so the balance becomes 10 + 200 = 210.
        Assert.Equal(210, Env.user.hcAmount);
    }

    [Fact]
    public void InterstitialShowsSevenMinutesAfterStartThenEveryFive()
    {
        Boot();
        Env.ads.ShowDelayedFullScreenAd();
        Assert.Equal(0, Chartboost.CBBinding.hostInterstitialsShown);
        // One 420-second frame puts the clock seven minutes past start, so the first interstitial
        // is due. The second call in the same moment shows nothing.
        EngineHost.frameTime = 420;
        EngineHost.RunFrame();
        Env.ads.ShowDelayedFullScreenAd();
        Env.ads.ShowDelayedFullScreenAd();
        Assert.Equal(1, Chartboost.CBBinding.hostInterstitialsShown);
        // Five more minutes make the next interstitial due.
        EngineHost.frameTime = 300;
        EngineHost.RunFrame();
        Env.ads.ShowDelayedFullScreenAd();
        Assert.Equal(2, Chartboost.CBBinding.hostInterstitialsShown);
    }
}
