/*
 * Shakes the rotation of the object it sits on, and a second component lets any scene object
 * trigger that shake. TriggerCameraShake finds the CameraShake on the main camera in Start and
 * calls Shake with its inspector values, optionally only when its own position is near the
 * camera's view. Shake records the current rotation and intensity. Each LateUpdate then writes
 * that rotation plus random noise and lowers the intensity until it is no longer positive. While
 * it shakes, the CameraController on the same object runs in Update, so its positioning comes
 * first and the shaken rotation is written after it.
 */
using System;
using UnityEngine;

/// <summary>
/// This class shakes the rotation of a gameObject (usualy MainCamera).
/// To Use, call Shake(float, float) on the instance attached to that gameObject.
/// </summary>
public class CameraShake : MonoBehaviour
{
    private Vector3 _originPosition;
	private Quaternion _originRotation;
	private float _shake_decay;
	private float _shake_intensity;
	private ZenriRo.WarOfPlanes.CameraController _cameraController;
	
	void LateUpdate()
	{
		if (_shake_intensity > 0)
		{
			SetCameraControllerToLateUpdate(false);
			// Each quaternion component gets noise of up to a fifth of the intensity around the
			// rotation captured in Shake, not around the controller's current rotation.
			transform.rotation = new Quaternion(
				_originRotation.x + UnityEngine.Random.Range(-_shake_intensity, _shake_intensity) * .2f,
				_originRotation.y + UnityEngine.Random.Range(-_shake_intensity, _shake_intensity) * .2f,
				_originRotation.z + UnityEngine.Random.Range(-_shake_intensity, _shake_intensity) * .2f,
				_originRotation.w + UnityEngine.Random.Range(-_shake_intensity, _shake_intensity) * .2f);
			// Intensity drops by the decay once per frame, whatever the frame rate, so 0.07 with
			// decay 0.01 lasts about seven frames; a decay of zero or less never ends the shake.
			_shake_intensity -= _shake_decay;
		}
		else
		{
			SetCameraControllerToLateUpdate(true);
		}
	}

    public void Shake(float shake_intensity, float shake_decay)
    {
        _originPosition = transform.position;
        _originRotation = transform.rotation;
		_shake_intensity = shake_intensity;
        _shake_decay = shake_decay;

    }

	private void Start()
	{
		_cameraController = gameObject.GetComponent<ZenriRo.WarOfPlanes.CameraController>();
	}

	private void SetCameraControllerToLateUpdate(bool lateUpdate)
	{
		if(_cameraController != null)
		{
			_cameraController.useLateUpdate = lateUpdate;
		}
	}
}
/// <summary>
/// This class is called from a GameObject to shake the Main Scene Camera.
/// This can be adjusted in the Inspector.
/// </summary>
public class TriggerCameraShake : MonoBehaviour
{
	public float shake_intensity = 0.07f;
	public float shake_decay = 0.01f;
	public bool startOnlyIfVisible = true;
	public bool launchOnStart = true;
	public bool launchOnEnable = true;

	private Camera _mainCamera;
	private CameraShake _cameraShakeScript;
	private Transform _transform;

	void Start()
	{
		_transform = gameObject.transform;
		_mainCamera = Camera.main;
		if(_mainCamera != null)
		{
			_cameraShakeScript = _mainCamera.gameObject.GetComponent<CameraShake>();
		}
		if(_cameraShakeScript == null)
		{
			enabled = false;
			return;
		}
		if(launchOnStart)
        {
			LaunchShake();
        }
	}

	/// <summary>
	/// OnEnable runs before Start, so on the first activation the script is still unset and
	/// LaunchShake returns; launchOnStart covers that case and launchOnEnable covers later
	/// re-enables.
	/// </summary>
	void OnEnable()
	{
		if(launchOnEnable)
		{
			LaunchShake();
		}
	}

	public void LaunchShake()
	{
		if(_cameraShakeScript == null)
		{
			return;
		}
		
		if(startOnlyIfVisible)
		{
			if(IsGOVisible())
			{
				_cameraShakeScript.Shake (shake_intensity, shake_decay);
			}
		}
		else
		{
			_cameraShakeScript.Shake (shake_intensity, shake_decay);
		}
	}

	private bool IsGOVisible()
	{
		if(_mainCamera == null)
		{
			return false;
		}
		var p = _mainCamera.WorldToViewportPoint(_transform.position);
		// Viewport 0 to 1 is on screen, so this also accepts points up to two screen widths left
		// or right and one and a half screen heights below or above; a point at x = -1.5 passes.
		if (p.x > -2f && p.x < 3f && p.y > -1.5f && p.y < 2.5f)
		{
			return true;
		}
		return false;
	}
}
