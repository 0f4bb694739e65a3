/*
 * Base for screen models that bind their own fields to a view object in the scene. A subclass
 * names its view through GetViewObjectName, and UpdateBind finds that object and binds to it only
 * while no view is recorded.
 */
using SmartBinder.Unity;
using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
public class BaseSelfBindModel
{
    protected GameObject _viewGameObject = null;
    protected UnitySmartBinder _binder = null;

    public virtual string GetViewObjectName()
    {
        return "!!UNDEFINED!!";
    }

    /// <summary>
    /// Reuses one binder: old bindings are dropped before new ones are added. The view is recorded
    /// only when AddBind succeeds, so after a failed bind UpdateBind will try again.
    /// </summary>
    protected void BindTo(GameObject viewGO)
    {
        if (_binder != null)
        {
            _binder.UnbindAll();
        }
        else
        {
            _binder = new UnitySmartBinder();
        }
        _viewGameObject = null;
        if (viewGO != null && _binder.AddBind(this, viewGO))
        {
            _binder.UpdateAllBindings();
            _viewGameObject = viewGO;
        }
    }

    protected void BindTo(string viewGOName)
    {
        GameObject binderGO = GameObject.Find(viewGOName);
        if ( binderGO != null )
        {
            BindTo(binderGO);
        }
        else
        {
            Debug.LogWarning(string.Format("{0}.BindTo can't find  view game object [{1}]", GetType().Name, viewGOName));
        }
    }

    /// <summary>
    /// A destroyed view GameObject compares equal to null in Unity, so after a scene change the
    /// next call looks the view up and binds again.
    /// </summary>
    public virtual void UpdateBind()
    {
        if (_viewGameObject == null )
        {
            BindTo(GetViewObjectName());
        }
    }

    public virtual void OnStart()
    {

    }
}
}
