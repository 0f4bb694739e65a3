using UnityEngine;

/// <summary>
/// Commands for joystick DF gui control.
/// </summary>
[RequireComponent (typeof(dfButton))]
public class Joystick_DF : MonoBehaviour 
{
	
	/// <summary>
	/// The center sprite of the joystick.
	/// </summary>
	public  dfSprite center; 
	
	/// <summary>
	/// The joystick button.
	/// </summary>
	private dfButton _joysticButton;
	
	/// <summary>
	/// flag is true while pressing on the button joystick.
	/// </summary>
	private bool isPressed;
	
	/// <summary>
	/// The center of backraund joystick.
	/// </summary>
	private Vector2 _localCenter;
	
	/// <summary>
	/// The joystick direction  in range of -1 to 1.
	/// </summary>
	private Vector2 _joystickDirection;
	
	/// <summary>
	/// The radius of the joystick.
	/// </summary>
	public float joystickRadius = 10;
	
	/// <summary>
	/// The bool value for determining whether to use input control over the axes.
	/// </summary>
	public bool useAxisInputForControl = true; 
	
	/// <summary>
	/// The horizontal axis control.
	/// </summary>
	public string horizontalAxis = "Horizontal";
	
	/// <summary>
	/// The vertical axis control.
	/// </summary>
	public string verticalAxis = "Vertical";
	
	/// <summary>
	/// Occurs on jostik event.
	/// </summary>
	public event System.Action<Vector2> onJoysticEvent;
	
	/// <summary>
	/// Occurs on joystick stop event.
	/// </summary>
	public event System.Action onJoystickStopEvent;
	
	/// <summary>
	/// Initializes the joystick.
	/// </summary>
	public void Start()
	{
		// The button is guaranteed by RequireComponent, so only the center sprite needs a fallback
		// lookup.
		_joysticButton = GetComponent<dfButton>();
		if(center == null)
		{
			center = transform.GetComponentInChildren<dfSprite>();
			if(center == null)
			{
				Debug.LogError("Center of the joystick is not found.");
			}
		}
		// Must run after center is resolved; a missing center makes this throw on center.Size.
		CalculateLocalCenter();
	}
	
	/// <summary>
	/// Update this instance. Uses input control over the axes for control.
	/// </summary>
	void Update()
	{
		UseAxisInput();
	}
	
	/// <summary>
	/// Uses the axis input to control.
	/// </summary>
	void UseAxisInput()
	{
		// While a finger is on the joystick, touch input owns the direction and axis input is
		// ignored.
		if(!useAxisInputForControl || isPressed)
		{
			return;
		}
		
		// The y axis is flipped because GUI y grows downward while the input axis grows upward.
		Vector2 coeff = new Vector2(1, -1);
		_joystickDirection.x = coeff.x * Input.GetAxis(horizontalAxis);
		_joystickDirection.y = coeff.y * Input.GetAxis(verticalAxis);
		// Normalizing gives a unit vector, or zero when both axes read zero, so diagonal keys are
		// not faster than straight ones.
		_joystickDirection.Normalize();
		SendMessageOnJoystick();
		// Forced, so the center sprite always sits at the full radius along the axis direction, or
		// at the center when the direction is zero.
		UpdatesCoordinatesToRadius(true);
	}
	
	/// <summary>
	/// The action is performed during pressing the mouse button.
	/// </summary>
	/// <param name="control">Control.</param>
	/// <param name="mouseEvent">Mouse event.</param>
	public void OnMouseMove(dfControl control, dfMouseEventArgs mouseEvent)
	{
		if(isPressed)
		{ 
			// Order matters: the sprite is moved first, the direction is read from its new offset,
			// and only then is it clamped back to the radius.
			SetPosition(mouseEvent.Position);
			CalculateJoysticDirection();
			UpdatesCoordinatesToRadius(false);
			SendMessageOnJoystick();
		}
	}
	
	/// <summary>
	/// The action is performed when the mouse button is pressed.
	/// </summary>
	/// <param name="control">Control.</param>
	/// <param name="mouseEvent">Mouse event.</param>
	public void OnMouseDown(dfControl control, dfMouseEventArgs mouseEvent)
	{
		isPressed  = true;
		// Only moves the sprite; no event is sent until the first move.
		SetPosition(mouseEvent.Position);
	}
	
	/// <summary>
	/// The action is performed when the mouse button is not pressed.
	/// </summary>
	/// <param name="control">Control.</param>
	/// <param name="mouseEvent">Mouse event.</param>
	public void OnMouseUp(dfControl control, dfMouseEventArgs mouseEvent)
	{
		isPressed = false;
		// Resets the sprite but leaves _joystickDirection at its last value; listeners get the
		// stop event instead of a zero direction.
		SetCenterSpriteToJoysticCenter();
		SendMessageJoystickStop();
	}
	
	/// <summary>
	/// Calculates the center sprite.
	/// </summary>
	void CalculateLocalCenter()
	{
		// Top-left position that centers the sprite inside the button, e.g. a 100x100 button and a
		// 20x20 sprite give (40, 40).
		_localCenter = _joysticButton.Size * 0.5f - center.Size * 0.5f;
	}
	
	/// <summary>
	/// Sets the center sprite to center of backraund joystick. Joystick resets..
	/// </summary>
	void SetCenterSpriteToJoysticCenter()
	{
		center.RelativePosition = _localCenter;
	}
	
	/// <summary>
	/// Calculates the joystic direction vector.
	/// </summary>
	void CalculateJoysticDirection()
	{
		// Only the direction is kept; how far the finger moved is lost, so output is either full
		// deflection or zero.
		_joystickDirection = (Vector2)center.RelativePosition - _localCenter;
		_joystickDirection.Normalize();
	}
	
	/// <summary>
	/// Updates the center sprite coordinates.
	/// </summary>
	/// <param name="forceUpdate">If set to <c>true</c> force update.</param>
	void UpdatesCoordinatesToRadius(bool forceUpdate)
	{
		Vector2 offset = (Vector2)center.RelativePosition - _localCenter;
		float squredMagnitude = offset.sqrMagnitude;
		// Squared lengths avoid a square root; with radius 10, an offset of (8, 8) has 128 > 100
		// and is clamped.
		if(squredMagnitude > joystickRadius * joystickRadius || forceUpdate)
		{
			Vector2 newPosition = _localCenter + _joystickDirection * joystickRadius;
			center.RelativePosition = newPosition;
		}
	}
	
	/// <summary>
	/// Sends the message on joystick.
	/// </summary>
	void SendMessageOnJoystick()
	{
		Vector2 dir = new Vector2();
		dir.x = _joystickDirection.x;
		// The y is flipped back so listeners get the same sign as the input axis.
		dir.y = -_joystickDirection.y;
		// DontRequireReceiver keeps this from logging an error when no component handles
		// OnJoystick.
		gameObject.SendMessage("OnJoystick", dir, SendMessageOptions.DontRequireReceiver);
		if(onJoysticEvent!=null)
		{
			onJoysticEvent(dir);
		}
	}
	
	/// <summary>
	/// Sends the message joystick stop.
	/// </summary>
	void SendMessageJoystickStop()
	{
		gameObject.SendMessage("OnJoystickStop", SendMessageOptions.DontRequireReceiver);
		if(onJoystickStopEvent !=null)
		{
			onJoystickStopEvent();
		}
	}
	
	/// <summary>
	/// Sets the position of the center sprite.
	/// </summary>
	/// <param name="position">Position.</param>
	void SetPosition(Vector2 position)
	{
		position = _joysticButton.GetManager().ScreenToGui(position);
		// Converts the touch point to button-local coordinates and subtracts half the sprite size
		// so the sprite centers under the finger.
		position = position - (Vector2)_joysticButton.RelativePosition - center.Size * 0.5f;
		center.RelativePosition = position;
	}
	
	public Vector2 ScreenToGui(Vector2 position)
	{
		Vector2 guiSize = _joysticButton.GetManager().GetScreenSize();
		Camera mainCamera = Camera.main;
		// Scales from camera pixels to GUI units, e.g. a 960-wide GUI on a 1920-pixel camera gives
		// 0.5.
		float resolutionCoefX = guiSize.x/mainCamera.pixelWidth;
		float resolutionCoefY = guiSize.y/mainCamera.pixelHeight;
		
		position.x = position.x * resolutionCoefX;
		// Screen y grows upward and GUI y grows downward, so the value is mirrored against the GUI
		// height.
		position.y = guiSize.y - position.y * resolutionCoefY;
		return position;
	}

		
}
