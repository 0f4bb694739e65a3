/// <summary>
/// Turns game actions into analytics events: each method builds colon-separated event ids, often
/// ending in a plane, upgrade, level or achievement id, and passes them to GA.API.Design.NewEvent,
/// with or without a numeric value. In-app purchases also go to GA.API.Business.NewEvent as a USD
/// amount in whole cents. Ids begin with a currency or topic prefix such as HC, SC, XP, Plane,
/// Battle or Tutorial, followed by Spend, Income or an action name. The class keeps no state, so
/// its methods can be called in any order and as often as needed.
/// </summary>
public class WOPAnalytic
{
    public void IAPMoneyEvent(string iapName, int hcAmount, float usdCost)
    {
        // Only the business event id gets this prefix, and only in debug builds. The HC design
        // event below always uses the plain id.
        var debugText = string.Empty;
        if (UnityEngine.Debug.isDebugBuild)
            debugText = "[Debug]:";
        // Rounds to the nearest cent, so a float just under a whole cent keeps that cent.
        var cents = UnityEngine.Mathf.RoundToInt(usdCost*100);

        // For usdCost 4.99 in a release build, this sends the id "BankOption:IAP:<iapName>" with
        // "USD" and 499.
        GA.API.Business.NewEvent(string.Format("{0}BankOption:IAP:{1}",debugText, iapName), "USD", cents);
        GA.API.Design.NewEvent(string.Format("HC:Income:Payment:IAP:{0}", iapName), hcAmount);
    }

    public void AdColonyMoneyEvent(int hcAmount)
    {
        GA.API.Design.NewEvent("HC:Income:Payment:AdColony", hcAmount);
    }

    public void TapjoyMoneyEvent(int hcAmount)
    {
        GA.API.Design.NewEvent("HC:Income:Payment:Tapjoy", hcAmount);
    }

    public void BattleStartEvent(int playerLevel, string planeId)
    {
        GA.API.Design.NewEvent("Battle:Started");
        GA.API.Design.NewEvent("Battle:Start:Level", playerLevel);
        GA.API.Design.NewEvent(string.Format("Battle:Start:Plane:{0}", planeId));
    }

    public void BattleStarErrortEvent()
    {
        GA.API.Design.NewEvent("Battle:StartError");
    }

    public void BattleEndEvent(string planeId, ZenriRo.WarOfPlanes.GameResult gameResult)
    {
        // Only GameResultState.Win counts as a win, so every other state is reported as "Lose" in
        // the result id.
        var winGame = gameResult.gameState == ZenriRo.WarOfPlanes.GameResultState.Win;
        var userResult = gameResult.userResult;

        GA.API.Design.NewEvent("Battle:Ended");
        // Produces an id such as "Battle:Win:<winReason>:<planeId>", so results are split by
        // outcome, reason and plane together.
        GA.API.Design.NewEvent(string.Format("Battle:{0}:{1}:{2}", winGame ? "Win" : "Lose", gameResult.winReason, planeId));
        // Each reward goes out twice: once per plane and once under an aggregate XP, SC or HC
        // income id. VP is the exception and is sent only per plane.
        GA.API.Design.NewEvent(string.Format("Battle:Reward:XP:{0}", planeId), gameResult.rewardXP);
        GA.API.Design.NewEvent("XP:BattleReward", gameResult.rewardXP);
        GA.API.Design.NewEvent(string.Format("Battle:Reward:SC:{0}", planeId), gameResult.rewardSC);
        GA.API.Design.NewEvent("SC:Income:BattleReward", gameResult.rewardSC);
        GA.API.Design.NewEvent(string.Format("Battle:Reward:HC:{0}", planeId), gameResult.rewardHC);
        GA.API.Design.NewEvent("HC:Income:BattleReward", gameResult.rewardHC);
        GA.API.Design.NewEvent(string.Format("Battle:Reward:VP:{0}", planeId), gameResult.rewardVP);

        // Friendly kills are subtracted here, so kills must include them. For example, kills 5 and
        // teammatesKills 1 report 4 frags.
        GA.API.Design.NewEvent(string.Format("Battle:Result:Frags:{0}", planeId), userResult.kills - userResult.teammatesKills);
        GA.API.Design.NewEvent(string.Format("Battle:Result:FriendlyFrags:{0}", planeId), userResult.teammatesKills);
        GA.API.Design.NewEvent(string.Format("Battle:Result:EnemyGround:{0}", planeId), userResult.gameGoodActions);
        GA.API.Design.NewEvent(string.Format("Battle:Result:FriendlyGround:{0}", planeId), userResult.gameBadActions);
        // Whether the player's plane was destroyed becomes part of the id, not a value.
        GA.API.Design.NewEvent(string.Format("Battle:Result:{0}:{1}", userResult.planeDestroyed ? "Killed" : "Alive", planeId));
    }

    public void PlaneUpgradeEvent(string planeId, string upgradeId, int price, int xp)
    {
        GA.API.Design.NewEvent(string.Format("XP:Upgrade:{0}", upgradeId), xp);
        GA.API.Design.NewEvent(string.Format("Plane:Upgrade:{0}:{1}", planeId, upgradeId));
        GA.API.Design.NewEvent(string.Format("SC:Spend:Upgrade:{0}:{1}", planeId, upgradeId), price);
    }

    public void PlaneUpgradeSpeedupEvent(string planeId, string upgradeId, int price, float time)
    {
        // The float time is the event value, so time bought is tracked beside the HC price.
        GA.API.Design.NewEvent(string.Format("Plane:SpeedupTime:Upgrade:{0}:{1}", planeId, upgradeId), time);
        GA.API.Design.NewEvent(string.Format("HC:Spend:UpgradeSpeedUp:{0}:{1}", planeId, upgradeId), price);
    }

    public void PlaneBuyEvent(string planeId, int price, int xp)
    {
        GA.API.Design.NewEvent(string.Format("XP:PlaneBuy:{0}", planeId), xp);
        GA.API.Design.NewEvent(string.Format("Plane:Buy:{0}", planeId));
        GA.API.Design.NewEvent(string.Format("SC:Spend:PlaneBuy:{0}", planeId), price);
    }

    public void PlaneRepairEvent(string planeId, int price, float remainSeconds)
    {
        GA.API.Design.NewEvent(string.Format("Plane:Repair:{0}",planeId));
        // The seconds that were left on the repair are the value, and the HC price follows under
        // the spend id.
        GA.API.Design.NewEvent(string.Format("Plane:SpeedupTime:Repair:{0}", planeId), remainSeconds);
        GA.API.Design.NewEvent(string.Format("HC:Spend:Repair:{0}", planeId), price);
    }

    public void TutorialStepEvent(string step)
    {
        GA.API.Design.NewEvent(string.Format("Tutorial:Step:{0}", step));
    }

    public void HCConversionEvent(int hc,int sc)
    {
        // A conversion is logged as two events: HC spent and SC received.
        GA.API.Design.NewEvent("HC:Spend:Conversion", hc);
        GA.API.Design.NewEvent("SC:Income:Conversion", sc);
    }

    public void LevelUpEvent(int newLevel)
    {
        // Every level-up shares the single id "Level", and the new level is the value.
        GA.API.Design.NewEvent("Level", newLevel);
    }

    public void LevelUpIncomeEvent(int level, int scAmount, int hcAmount)
    {
        // The level is part of the id, for example "SC:Income:LevelUp:5", so each level's reward
        // is counted apart.
        GA.API.Design.NewEvent(string.Format("SC:Income:LevelUp:{0}", level.ToString()), scAmount);
        GA.API.Design.NewEvent(string.Format("HC:Income:LevelUp:{0}", level.ToString()), hcAmount);
    }

    public void AchievementHCIncomeEvent(string achievementId, int hcAmount)
    {
        GA.API.Design.NewEvent(string.Format("HC:Income:Achievement:{0}", achievementId), hcAmount);
    }
}
