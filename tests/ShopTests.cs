using System.Linq;
using UnityEngine;
using Xunit;
using ZenriRo.WarOfPlanes;
using static ScreenKit;

// The hangar (scene "Planes_Shop_UI", root "UI Root"): GUIShopModel over the profile.
public class ShopTests
{
    [Fact]
    public void BootOpensTheShopOnANewProfile()
    {
        GameObject shop = Boot();

        Assert.Equal(new[] { "LoadingScreen", "Planes_Shop_UI" }, EngineHost.loadedLevels);
        Assert.Equal("1", Label(shop, "LevelValLabel"));
        Assert.Equal("500", Label(shop, "SCValLabel"));
        Assert.Equal("10", Label(shop, "HCValLabel"));
        Assert.Equal("Biplane", Label(shop, "PlaneNameLabel"));
        Assert.Equal("Upgrade", Find<dfButton>(shop, "PlaneActionButton").Text);
        Assert.NotNull(GameObject.Find("Plane_p_biplane"));
        Assert.False(Find<dfSprite>(shop, "AchievementsCountBadge").IsVisible);
        Assert.Empty(EngineHost.exceptions);
    }
}
