namespace ZenriRo.WarOfPlanes
{
	/// <summary>
	/// Common part of the rows of the four "Upgrades_*" sheets; ids are unique across all four.
	/// ApplyUpgrade changes the plane config it is given, which must be a clone.
	/// </summary>
	public abstract class PlaneUpgradeCfg
	{
		public string id;
		public string uiName;
		public int price;
		public float time;
		public int xpGain;

		public abstract void ApplyUpgrade(PlaneCfg planeCfg);

		public override string ToString()
		{
			return string.Format("[{0}] id={1}", GetType().Name, id);
		}
	}

	public class PlaneHealthUpgradeCfg : PlaneUpgradeCfg
	{
		public float uiHealthAddition;

		public override void ApplyUpgrade(PlaneCfg planeCfg)
		{
			planeCfg.uiHealth += uiHealthAddition;
		}
	}

	public class PlaneFlightUpgradeCfg : PlaneUpgradeCfg
	{
		public float uiControlAddition;

		public override void ApplyUpgrade(PlaneCfg planeCfg)
		{
			planeCfg.flightParameters.uiParam += uiControlAddition;
		}
	}

	public class PlaneGunUpgradeCfg : PlaneUpgradeCfg
	{
		public float uiParamAddition;

		public override void ApplyUpgrade(PlaneCfg planeCfg)
		{
			planeCfg.gunCfg.uiParam += uiParamAddition;
		}
	}

	public class PlaneBombUpgradeCfg : PlaneUpgradeCfg
	{
		public float uiParamAddition;

		public override void ApplyUpgrade(PlaneCfg planeCfg)
		{
			planeCfg.bombCfg.uiParam += uiParamAddition;
		}
	}
}
