namespace ZenriRo.WarOfPlanes
{
	/// <summary>
	/// The first row of the "Globals" sheet: the new player's start, first-battle-of-the-day bonus,
	/// crystal prices and the bank's crystal packs (amount, discount percent, "hot" badge).
	/// </summary>
	public class GameGlobalsCfg
	{
		public string startPlaneID;
		public int startSC;
		public int startHC;

		public float xpForFirstBattle;
		public int scForFirstBattle;
		public int hcForFirstBattle;

		public float hcForMinute;
		public float scForHCConversionRate;
		public int minimalTierForConsumables;

		public int hcForMoney_3;
		public int discountForMoney_3;
		public bool isHitForMoney_3;
		public int hcForMoney_5;
		public int discountForMoney_5;
		public bool isHitForMoney_5;
		public int hcForMoney_10;
		public int discountForMoney_10;
		public bool isHitForMoney_10;
		public int hcForMoney_20;
		public int discountForMoney_20;
		public bool isHitForMoney_20;
		public int hcForMoney_50;
		public int discountForMoney_50;
		public bool isHitForMoney_50;
		public int hcForMoney_100;
		public int discountForMoney_100;
		public bool isHitForMoney_100;

		public override string ToString()
		{
			return string.Format("[GameGlobalsCfg] startPlaneID={0}", startPlaneID);
		}
	}
}
