/*
 * Shows a "Cheats" button, in development builds only, that toggles a draggable window listing
 * registered cheat buttons, scaled from a 1024x768 design size to the real screen. Subclasses fill
 * the list by overriding RegisterCheatsInUI and calling RegisterCheatInUI. Awake runs that
 * registration first because the scroll content height is computed from the element count right
 * after it. Start then keeps a single live controller through the static instance and destroys
 * later copies. Each row is either a button that invokes its action with its stored float
 * parameter or a caption-only separator.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

public class CheatsController : MonoBehaviour
{ 
  /// <summary>
  /// Set in Start by the first controller that gets there. Any later controller destroys itself,
  /// though its own Awake has already run.
  /// </summary>
  public static GameObject instance;
  public bool onlyOnThisScene;
  public float targetResolutionX = 1024;
  public float targetResolutionY = 768;

  public float windowHeight = 600;
  public float windowWidth = 600;

  public Rect cheatsButtonRect = new Rect(20, 120, 200, 80);
  public float listElementHeight = 80;
  public float elmentsPudding = 30;

  private bool _showWindow;
  private Rect _windowRect = new Rect(20, 20, 320, 350);
  private Rect _scrollRect = new Rect(20, 20, 300, 300);
  private Rect _scrollActiveRect = new Rect(0, 0, 400, 400);
  private Vector2 _scrollPosition = Vector2.zero;

  private int _elementsCount = 2;
  private float _heightFix = 1;
  private Vector2 elementsOffset;

  private bool isAllCheatsRegistered;

  private class CheatListElement
  {
    public string caption = string.Empty;
    public bool isSeparator = false;
    public float param;
    public Action<float> cheatFunction;
  }

  private List<CheatListElement> _cheatsElements = new List<CheatListElement>();

  protected virtual void Awake()
  {
    RegisterCheatsInUI();

    // Vertical scale factor. For example, Screen.height 1536 with a target of 768 gives 2, which
    // doubles the row height from 80 to 160 and the padding from 30 to 60.
    _heightFix = Screen.height / targetResolutionY;

    FixWindowSizeToResolution();
    FixButtonSizeToResolution();

    // Must follow FixWindowSizeToResolution, since the scroll area is derived from the already
    // scaled _windowRect.
    _scrollRect = GetScrolViewRect();
    listElementHeight *= _heightFix;
    elmentsPudding *= _heightFix;

    _elementsCount = _cheatsElements.Count + 1;
    // Content height covers the cheat count plus two row slots. With 14 cheats, rows of 80 and
    // padding of 30, that is 110 * 16 = 1760, so the last row can be scrolled into view.
    _scrollActiveRect = new Rect(0, 0, _scrollRect.width, (listElementHeight + elmentsPudding) * (_elementsCount + 1));
  }

  protected virtual void Start()
  {
    if (instance != null)
    {
      // If we are already in a level where the controller is, destroy the extra
      Destroy(gameObject);
      return;
    }

    instance = gameObject;
    // Don't destroy this object between levels if we don't specify to only be active on this level
    if (!onlyOnThisScene)
      DontDestroyOnLoad(gameObject);
  }

  private void OnGUI()
  {
    // Everything, including the toggle button, is drawn only in development builds.
    if (!Debug.isDebugBuild)
      return;

    if (GUI.Button(cheatsButtonRect, "Cheats"))
    {
      _showWindow = !_showWindow;
    }

    if (_showWindow)
    {
      // GUI.Window returns the rect after any drag, and it is stored back so the window stays
      // where it was moved.
      _windowRect = GUI.Window(0, _windowRect, DoMyWindow, "Cheats");
    }
  }

  void DoMyWindow(int windowID)
  {
    _scrollPosition = GUI.BeginScrollView(_scrollRect, _scrollPosition, _scrollActiveRect);

    CheatListElement elem = null;

    for (int i=0; i < _cheatsElements.Count;i++)
    {
      // Row i starts at (rowHeight + padding) * i inside the scroll content; with unscaled 80 and
      // 30, row 3 starts at 330.
      elementsOffset.y = (listElementHeight + elmentsPudding) * i;

      elem = _cheatsElements[i];
      if (!elem.isSeparator)
      {
        if (GUI.Button(new Rect(0, elementsOffset.y, _scrollRect.width, listElementHeight), elem.caption))
        {
          // Separators and entries registered without an action do nothing when clicked.
          if (elem.cheatFunction != null)
            elem.cheatFunction.Invoke(elem.param);
        }
      } 
      else
      {
        GUI.Label(new Rect(0, elementsOffset.y, _scrollRect.width, listElementHeight), elem.caption);
      }
    }

    GUI.EndScrollView();

    // Close window button 

    float buttonSize = 60 * _heightFix;
    // The close button sits flush with the window's top-right corner, and its size is 60 scaled by
    // the vertical factor.
    if (GUI.Button(new Rect(_windowRect.width - buttonSize, 0, buttonSize, buttonSize), "X"))
    {
      _showWindow = !_showWindow;
    }

    // Called after the list and close button are drawn, so those controls still take their clicks
    // while the rest of the window acts as a drag handle.
    GUI.DragWindow();
  }

  private void FixWindowSizeToResolution()
  {
    float xFix = Screen.width / targetResolutionX;
    float yFix = Screen.height / targetResolutionY;

    windowWidth *= xFix;
    windowHeight *= yFix;

    // Centres the scaled window on screen. For example, width 600 on a 2048-wide screen scales to
    // 1200 and starts at x 424.
    _windowRect = new Rect((Screen.width / 2) - windowWidth / 2, 
      (Screen.height / 2) - windowHeight / 2, 
      windowWidth, 
      windowHeight);
  }

  private void FixButtonSizeToResolution()
  {
    float xFix = Screen.width / targetResolutionX;
    float yFix = Screen.height / targetResolutionY;

    // Position and size are scaled separately on each axis, so the button keeps its relative place
    // but can change aspect ratio.
    cheatsButtonRect = new Rect(cheatsButtonRect.x * xFix, cheatsButtonRect.y * yFix,
      cheatsButtonRect.width * xFix, cheatsButtonRect.height * yFix);
  }

  /// <summary>
  /// Scroll area is 75% of the window width and 65% of its height, centred inside the window; x
  /// and y are offsets within the window.
  /// </summary>
  private Rect GetScrolViewRect()
  {
    float scrollWidth = _windowRect.width * 0.75f;
    float scrollHeight = _windowRect.height * 0.65f;
    float x = _windowRect.width / 2 - scrollWidth / 2;
    float y = _windowRect.height / 2 - scrollHeight / 2;

    return new Rect(x, y, scrollWidth, scrollHeight);
  }

  protected void ShowCheatWindow()
  {
    _showWindow = true;
  }

  protected void HideCheatWindow()
  {
    _showWindow = false;
  }

  // Base cant provide all cheats
  protected virtual void RegisterCheatsInUI()
  {
    // The base class registers nothing; the flag only makes repeated calls return early.
    if (isAllCheatsRegistered)
      return;

    isAllCheatsRegistered = true;
  }

  protected void RegisterCheatInUI(string caption, Action<float> action, float param)
  {
    RegisterCheatInUI(caption, action, param, false);
  }

  protected void RegisterCheatInUI(string caption, Action<float> action, float param, bool isSeparator)
  {
    // Entries are drawn in the order they are added, and a separator shows its caption as a label.
    CheatListElement el = new CheatListElement();
    el.caption = caption;
    el.isSeparator = isSeparator;
    el.cheatFunction = action;
    el.param = param;

    _cheatsElements.Add(el);
  }
}
