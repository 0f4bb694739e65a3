/*
 * Holds one bot's settings: plane and upgrade config ids, its behavior, and two groups of tuning
 * values, one for fighters and one for bombers.
 */
namespace ZenriRo.WarOfPlanes
{
	public class BotCfg
	{
		public enum BotBehavior
		{
			Fighter,
			Bomber
		}
		public string id;
		public string planeCfg;
		public string upgradeCfgs;
		public BotBehavior behavior;
		//fihter properties
		public float startFireRadius;
		public float startFireCone;
		public float randomMovementRadius;
		public float minFireTime;
		//bomber properties
		public float bombingHeight;
		public float bombingDuration;
		public float bombingTimeError;
	}
}
