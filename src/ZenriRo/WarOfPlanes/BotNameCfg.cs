/*
 * Plain holder for a bot's two name strings.
 */
using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
	public class BotNameCfg
	{
		public string name;
		public string secondName;
	}
}
