/*
 * Unity component that binds and initialises a HUDModel on Start and tears it down on destroy.
 */
using UnityEngine;
using ZenriRo.WarOfPlanes;

namespace ZenriRo.WarOfPlanes
{

	public class HUDOnLoadActions : MonoBehaviour
	{
		private HUDModel _hud = new HUDModel();

		void Start()
		{
			_hud.UpdateBind();
			_hud.Init();
		}

		void OnDestroy()
		{
			_hud.OnDestroy();
		}

	}

}
