namespace ZenriRo.WarOfPlanes
{
	/// <summary>
	/// One row of the "Planes" sheet. flightParameters, gunCfg and bombCfg are links by id into
	/// "FlightParams" and "Guns"; upgradesList links into every "Upgrades_*" sheet, in offer order.
	/// upgradeLevel is runtime state kept on the base row (set from the plane's saved state).
	/// </summary>
	public class PlaneCfg
	{
		public enum PlaneClass
		{
			Fighter,
			Attacker,
			Bomber
		}

		public string id;
		public string uiName;
		public PlaneClass planeClass;
		public int tier;
		public int unlockLevel;
		public float price;
		public float xpGainForBuy;
		public float repairTime;
		public float uiHealth;

		public PlaneMovementCfg flightParameters;
		public ProjectileWeaponCfg gunCfg;
		public ProjectileWeaponCfg bombCfg;
		public PlaneUpgradeCfg[] upgradesList;

		public int upgradeLevel;

		public override string ToString()
		{
			return string.Format("[PlaneCfg] id={0}", id);
		}

		/// <summary>
		/// Copies the linked flight and weapon configs too, so upgrades applied to the clone never
		/// reach the shared rows; the upgrades list is shared.
		/// </summary>
		public PlaneCfg Clone()
		{
			PlaneCfg clone = (PlaneCfg)MemberwiseClone();
			if (flightParameters != null) clone.flightParameters = flightParameters.Clone();
			if (gunCfg != null) clone.gunCfg = gunCfg.Clone();
			if (bombCfg != null) clone.bombCfg = bombCfg.Clone();
			return clone;
		}
	}
}
