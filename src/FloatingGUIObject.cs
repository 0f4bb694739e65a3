/*
 * Keeps a UI element pinned over a world-space target. Each LateUpdate projects the target through
 * the main camera into viewport space, can clamp it inside screen margins, and maps it back
 * through the UI camera to place this object. Hiding works by scaling to zero and then restoring
 * the scale captured in Init, and distance scaling changes that scale only while the element is
 * visible. Init must find the target and both cameras before anything moves, and LateUpdate
 * retries Init each frame while a camera is missing. SetTargetObject lets a spawner attach a
 * target after creation.
 */
using UnityEngine;


public class FloatingGUIObject : MonoBehaviour
{
    public GameObject _targetGameObject;
    public bool _destroyIfTargetObjectIsNull = true;
    public bool _hideIfTargetObjectDisabled = true;
    public bool _drawIfTargetOnScreen = true;
    public bool _drawIfTargetOutScreen = true;
    public bool _keepPointerInScreen;
    public Vector2 _offsetForInscreenHorizontal = Vector2.zero;
    public Vector2 _offsetForInscreenVertical = Vector2.zero;
    private Transform _targetTransform;
    private Camera _guiCamera;
    private Camera _worldCamera;
    private bool isVisible = true;
    private Vector3 _previousScale = new Vector3(1f, 1f, 1f);
    public float distanceForStartScaling = 100f;
    public bool scaleByDistance;
    public string uiCameraName = "UI Camera";

    void Awake()
    {
        Init();
    }

    void Start()
    {
    }

    public void Init()
    {
        // Without a target the component turns itself off, and SetTargetObject is what turns it
        // back on.
        if (_targetGameObject == null)
        {
            enabled = false;
            return;
        }

        _targetTransform = _targetGameObject.transform;
        GameObject uiCamera = GameObject.Find(uiCameraName);
        // The UI camera is found by name, so a renamed camera leaves this null and LateUpdate
        // keeps calling Init.
        _guiCamera = uiCamera != null ? uiCamera.camera : null;
        _worldCamera = Camera.main;

        _previousScale = transform.localScale;
    }

    public void SetTargetObject(GameObject target)
    {
        _targetGameObject = target;
        enabled = true;

        if (_targetGameObject == null)
        {
            enabled = false;
            return;
        }

        _targetTransform = _targetGameObject.transform;
    }

    void LateUpdate()
    {
        // Destroy is deferred to the end of the frame, so the null check below is still needed to
        // stop this frame's work.
        DestroyGOIfNeeded();
        HideIfTargetDisabled();

        if (_targetGameObject == null || !_targetGameObject.activeInHierarchy)
        {
            return;
        }

        if (_worldCamera == null || _guiCamera == null)
        {
            Init();
            return;
        }

        UpdatePositionToTarget();
        UpdateScaleByDistance();
    }

    private Vector3 UpdatePositionToTarget()
    {
        if (_targetTransform == null)
        {
            return new Vector3(0, 0, 0);
        }

        Vector3 currentScreenPos = _worldCamera.WorldToViewportPoint(_targetTransform.position);

        UpdateVisibleState(currentScreenPos);

        //apply ifNecessary
        if (_keepPointerInScreen)
        {
            currentScreenPos = UpdatePosByScreenBounds(currentScreenPos);
        }

        Vector3 guiPos = _guiCamera.ViewportToWorldPoint(currentScreenPos);
        guiPos.z = 0;
        transform.position = guiPos;

        return currentScreenPos;
    }

    private void UpdateVisibleState(Vector3 currentScreenPos)
    {
        // The element is hidden first, then shown again only if the flag for the current on-screen
        // or off-screen case allows it.
        SetWidgetVisible(false);

        if (IsWidgetOnScreen(currentScreenPos))
        {
            if (_drawIfTargetOnScreen)
            {
                SetWidgetVisible(true);
            }
        }

        if (!IsWidgetOnScreen(currentScreenPos))
        {
            if (_drawIfTargetOutScreen)
            {
                SetWidgetVisible(true);
            }
        }
    }

    private bool IsWidgetOnScreen(Vector3 currentScreenPos)
    {
        // The bounds are strict, so a point exactly on an edge, such as x = 0 or x = 1, counts as
        // off screen.
        if (currentScreenPos.x < 1 && currentScreenPos.x > 0 &&
            currentScreenPos.y < 1 && currentScreenPos.y > 0)
        {
            return true;
        }

        return false;
    }

    private void SetWidgetVisible(bool visible)
    {
        isVisible = visible;

        if (!visible)
        {
            transform.localScale = new Vector3(0f, 0f, 1f);
        }

        if (visible)
        {
            transform.localScale = _previousScale;
        }
    }

    private Vector3 UpdatePosByScreenBounds(Vector3 currentScreenPos)
    {
        Vector3 finalScreenPos = new Vector3(currentScreenPos.x, currentScreenPos.y, currentScreenPos.z);

        // Horizontal.x is the left margin and Horizontal.y the right one; for example, x = 1.3
        // with a right margin of 0.1 clamps to 0.9.
        if (finalScreenPos.x > 1 - _offsetForInscreenHorizontal.y)
        {
            finalScreenPos.x = 1 - _offsetForInscreenHorizontal.y;
        }

        if (finalScreenPos.x < _offsetForInscreenHorizontal.x)
        {
            finalScreenPos.x = _offsetForInscreenHorizontal.x;
        }

        // Vertical.y is the bottom margin and Vertical.x the top one, because viewport y grows
        // upward.
        if (finalScreenPos.y < _offsetForInscreenVertical.y)
        {
            finalScreenPos.y = _offsetForInscreenVertical.y;
        }

        if (finalScreenPos.y > 1 - _offsetForInscreenVertical.x)
        {
            finalScreenPos.y = 1 - _offsetForInscreenVertical.x;
        }
        return finalScreenPos;
    }

    private void UpdateScaleByDistance()
    {
        // Scaling is skipped while the element is hidden, so the zero scale set by
        // SetWidgetVisible is not overwritten.
        if (scaleByDistance && isVisible)
        {
            //calculate distance
            float distance = (_targetTransform.position - _worldCamera.transform.position).magnitude;

            if (distance > distanceForStartScaling)
            {
                // For example, a threshold of 100 and a distance of 250 give a uniform scale of
                // 0.4, set directly rather than relative to the saved scale.
                float multiplyer = distanceForStartScaling / distance;
                transform.localScale = new Vector3(multiplyer, multiplyer, multiplyer);
            }
            else
            {
                transform.localScale = _previousScale;
            }
        }
    }

    private void DestroyGOIfNeeded()
    {
        if (_targetGameObject == null && _destroyIfTargetObjectIsNull)
        {
            Destroy(gameObject);
        }
    }

    private void HideIfTargetDisabled()
    {
        if (_targetGameObject == null)
        {
            return;
        }

        if (!_targetGameObject.activeInHierarchy && _hideIfTargetObjectDisabled)
        {
            SetWidgetVisible(false);
        }
    }
}
