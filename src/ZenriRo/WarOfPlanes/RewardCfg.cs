namespace ZenriRo.WarOfPlanes
{
	/// <summary>
	/// One row of the "LevelupRewards" sheet; row i is level i + 1, and the first row's xpRequired is
	/// the starting XP.
	/// </summary>
	public class RewardCfg
	{
		public int level;
		public float xpRequired;
		public int scReward;
		public int hcReward;

		public override string ToString()
		{
			return string.Format("[RewardCfg] level={0}", level);
		}
	}
}
