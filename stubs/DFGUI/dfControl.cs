// Stands in for Daikon Forge GUI's dfControl (the base of every control), its event arguments and
// delegates. Input comes from the host: DoClick / DoMouseDown / DoMouseMove / DoMouseUp play a
// tap on the control, raising the C# events and the by-name signals DFGUI sends to the scripts on
// the control's GameObject (OnClick, OnMouseDown, OnMouseMove, OnMouseUp, OnGotFocus, OnLostFocus).
using System;
using System.Reflection;
using UnityEngine;

public delegate void MouseEventHandler(dfControl control, dfMouseEventArgs mouseEvent);
public delegate void PropertyChangedEventHandler<T>(dfControl control, T value);

public class dfControlEventArgs
{
    public dfControlEventArgs(dfControl source)
    {
        Source = source;
    }

    public dfControl Source { get; private set; }
}

public class dfMouseEventArgs : dfControlEventArgs
{
    public dfMouseEventArgs(dfControl Source) : base(Source)
    {
    }

    /// <summary>Screen position of the pointer (pixels, y up).</summary>
    public Vector2 Position { get; set; }
}

public class dfFocusEventArgs : dfControlEventArgs
{
    public dfFocusEventArgs(dfControl source) : base(source)
    {
    }
}

public class dfControl : MonoBehaviour
{
    private static dfControl _focused;
    private static int _topZOrder;

    private bool _isVisible = true;
    private Color32 _color = new Color32(255, 255, 255, 255);
    private float _opacity = 1f;
    private Vector3 _relativePosition;
    private Vector2 _size;
    private int _zOrder;

    public event MouseEventHandler Click;
    public event MouseEventHandler MouseDown;
    public event MouseEventHandler MouseUp;

    /// <summary>A control shows only while it and every parent control are visible.</summary>
    public bool IsVisible
    {
        get
        {
            dfControl parent = transform.parent != null ? transform.parent.GetComponent<dfControl>() : null;
            return _isVisible && (parent == null || parent.IsVisible);
        }
        set { _isVisible = value; }
    }

    public Color32 Color { get { return _color; } set { _color = value; } }

    public float Opacity { get { return _opacity; } set { _opacity = Mathf.Clamp01(value); } }

    /// <summary>Position of the top-left corner relative to the parent control (y down).</summary>
    public Vector3 RelativePosition { get { return _relativePosition; } set { _relativePosition = value; } }

    public Vector2 Size { get { return _size; } set { _size = value; } }



    public void Show()
    {
        IsVisible = true;
    }

    public void Hide()
    {
        IsVisible = false;
    }

    public void BringToFront()
    {
        _zOrder = ++_topZOrder;
    }

    /// <summary>Nothing is laid out off-screen: positions and sizes stay as set.</summary>
    public void PerformLayout()
    {
    }

    public dfGUIManager GetManager()
    {
        for (Transform t = transform; t != null; t = t.parent)
        {
            dfGUIManager manager = t.GetComponent<dfGUIManager>();
            if (manager != null)
            {
                return manager;
            }
        }
        return null;
    }

    /// <summary>Instantiates the prefab as a child of this control and returns its control.</summary>
    public dfControl AddPrefab(GameObject prefab)
    {
        GameObject go = (GameObject)Instantiate(prefab);
        go.transform.parent = transform;
        return go.GetComponent<dfControl>();
    }

    public void Focus()
    {
        if (_focused == this)
        {
            return;
        }
        dfControl old = _focused;
        _focused = this;
        if (old != null)
        {
            old.Signal("OnLostFocus", old, new dfFocusEventArgs(old));
        }
        Signal("OnGotFocus", this, new dfFocusEventArgs(this));
    }

    public void Unfocus()
    {
        if (_focused == this)
        {
            _focused = null;
            Signal("OnLostFocus", this, new dfFocusEventArgs(this));
        }
    }

    public virtual void OnMouseDown(dfMouseEventArgs args)
    {
        Signal("OnMouseDown", this, args);
        if (MouseDown != null)
        {
            MouseDown(this, args);
        }
    }

    public virtual void OnMouseMove(dfMouseEventArgs args)
    {
        Signal("OnMouseMove", this, args);
    }

    public virtual void OnMouseUp(dfMouseEventArgs args)
    {
        Signal("OnMouseUp", this, args);
        if (MouseUp != null)
        {
            MouseUp(this, args);
        }
    }

    public virtual void OnClick(dfMouseEventArgs args)
    {
        Signal("OnClick", this, args);
        if (Click != null)
        {
            Click(this, args);
        }
    }

    // ---- host side: input as a tap on the screen would give it ----

    /// <summary>True when a tap can reach the control: active, enabled and visible.</summary>
    public bool CanHit
    {
        get { return this != null && enabled && gameObject.activeInHierarchy && IsVisible; }
    }

    /// <summary>A full tap: mouse down, mouse up, then click. False (and nothing raised) when the
    /// control can't be hit.</summary>
    public bool DoClick()
    {
        if (!CanHit)
        {
            return false;
        }
        dfMouseEventArgs args = new dfMouseEventArgs(this);
        OnMouseDown(args);
        OnMouseUp(args);
        OnClick(args);
        return true;
    }

    public bool DoMouseDown(Vector2 position = default(Vector2))
    {
        return Raise(OnMouseDown, position);
    }

    public bool DoMouseMove(Vector2 position)
    {
        return Raise(OnMouseMove, position);
    }

    public bool DoMouseUp(Vector2 position = default(Vector2))
    {
        return Raise(OnMouseUp, position);
    }

    private bool Raise(Action<dfMouseEventArgs> handler, Vector2 position)
    {
        if (!CanHit)
        {
            return false;
        }
        dfMouseEventArgs args = new dfMouseEventArgs(this);
        args.Position = position;
        handler(args);
        return true;
    }

    /// <summary>
    /// Calls the method of that name on every enabled script of this GameObject whose parameters
    /// take the arguments given (or take none), whatever its access.
    /// </summary>
    protected void Signal(string name, params object[] args)
    {
        foreach (MonoBehaviour script in GetComponents<MonoBehaviour>())
        {
            if (script == null || !script.enabled)
            {
                continue;
            }
            for (Type t = script.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo method = FindSignalTarget(t, name, args);
                if (method != null)
                {
                    method.Invoke(script, method.GetParameters().Length == 0 ? null : args);
                    break;
                }
            }
        }
    }

    private static MethodInfo FindSignalTarget(Type type, string name, object[] args)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        foreach (MethodInfo method in type.GetMethods(flags))
        {
            if (method.Name != name)
            {
                continue;
            }
            ParameterInfo[] ps = method.GetParameters();
            if (ps.Length == 0)
            {
                return method;
            }
            if (ps.Length != args.Length)
            {
                continue;
            }
            bool fits = true;
            for (int i = 0; i < ps.Length && fits; i++)
            {
                fits = args[i] == null || ps[i].ParameterType.IsInstanceOfType(args[i]);
            }
            if (fits)
            {
                return method;
            }
        }
        return null;
    }
}
