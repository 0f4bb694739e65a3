/*
 * Follows the user's plane with a fixed offset, widens the field of view with the camera's speed
 * and keeps the camera inside the level borders. The static instance points to the most recently
 * awakened controller until that controller is destroyed. Each frame runs follow, zoom and clamp
 * in either Update or LateUpdate, as useLateUpdate selects; CameraShake switches that flag while
 * it shakes.
 */
using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
	public class CameraController : MonoBehaviour
	{
		private static CameraController _instance = null;

		public static CameraController instance
		{
			get
			{
				return _instance;
			}
		}

		public Vector3 positionOffset;
		public Vector3 targetOffset;

		public float minSpeedToFOV = 7;//units/second
		public float maxSpeedToFOV = 30;//units/secon
		public float minFov = 30;
		public float maxFov = 90;
		public float fovSpeed = 1;//degree/second

		public bool useLateUpdate = true;

		private Transform _targetObjectTransform;
		private Vector3 _prevPos = new Vector3(0, 0, 0);

		private Transform _transform;
		private float _fov;//degree

		public Transform targetObjectTransform
		{
			get
			{
				return _targetObjectTransform;
			}
			set
			{
				_targetObjectTransform = value;
				if (_targetObjectTransform != null)
				{
					// Resetting the previous position to the new target's camera spot keeps the
					// jump to a newly spawned plane from reading as speed.
					_prevPos = _targetObjectTransform.position + positionOffset;
				}
			}
		}


		private void Awake()
		{
			_transform = gameObject.transform;
			_fov = camera.fieldOfView;
			_instance = this;
		}

		private void Start()
		{
			Env.game.activeGameMode.onUserPlayersPlaneSpawned += OnUserPlaneSpawned;
			WarPlane wp = Env.game.activeGameMode.userPlayer.warPlane;
			if (wp != null)
			{
				targetObjectTransform = wp.transform;
			}
		}

		private void OnUserPlaneSpawned(IPlayer userPlayer)
		{
			targetObjectTransform = userPlayer.warPlane.transform;
		}

		private void OnDestroy()
		{
			_instance = null;
			Env.game.activeGameMode.onUserPlayersPlaneSpawned -= OnUserPlaneSpawned;
		}

		private void CheckBorders()
		{
			_transform.position = LevelBorders.instance.ClampCameraPosition(_transform.position);
		}

		private void UpdateFOVBySpeed()
		{
			float speed = (_transform.position - _prevPos).magnitude / Time.deltaTime;

			// Speed maps linearly to FOV: with the defaults k = 60/23, about 2.6 degrees per
			// unit/s, so 18.5 units/s gives 60 degrees, and results are clamped to minFov..maxFov.
			float k = (maxFov - minFov) / (maxSpeedToFOV - minSpeedToFOV);
			float needFov = minFov + (speed - minSpeedToFOV) * k;
			needFov = Mathf.Clamp(needFov, minFov, maxFov);
			// FOV moves toward the goal by at most fovSpeed times deltaTime per frame and snaps to
			// it once closer than that.
			float deltaFov = fovSpeed * Time.deltaTime;

			if (Mathf.Abs(needFov - _fov) > deltaFov)
			{
				if (needFov > _fov)
				{
					_fov += deltaFov;
				}
				else
				{
					_fov -= deltaFov;
				}
			}
			else
			{
				_fov = needFov;
			}

			camera.fieldOfView = _fov;
			// Stored before CheckBorders, so speed is measured on the unclamped follow position.
			_prevPos = _transform.position;
		}

		private void UpdateLookAt()
		{
			if (_targetObjectTransform == null) return;
			Vector3 target = _targetObjectTransform.position;
			Vector3 pos = target + positionOffset;
			target += targetOffset;

			_transform.position = pos;
			_transform.forward = target - pos;
		}

		private void Update()
		{
			if (useLateUpdate) return;
			UpdateLookAt();
			UpdateFOVBySpeed();
			CheckBorders();
		}

		private void LateUpdate()
		{
			if (!useLateUpdate) return;
			UpdateLookAt();
			UpdateFOVBySpeed();
			CheckBorders();
		}

	}
}
