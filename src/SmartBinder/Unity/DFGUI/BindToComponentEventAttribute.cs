/*
 * Binds the marked method to a named event on components of any given type found on the listed
 * GameObjects. The subscription actions are built by a private SubscribeToEventAttribute created
 * from the event name.
 */
using System;
using System.Reflection;

namespace SmartBinder.Unity.DFGUI
{
    [AttributeUsage(AttributeTargets.Method)]
    public class BindToComponentEventAttribute : BindTargetGameObjectAttribute, IBindActionAttribute
    {
        private SubscribeToEventAttribute _internalSTEA;

        /// <summary>
        /// componentType sets what the base searches for, and eventName sets which event is
        /// subscribed.
        /// </summary>
        public BindToComponentEventAttribute(string eventName, Type componentType, params string[] gameObjectNames)
            : base(componentType, false, gameObjectNames)
        {
            // Built per attribute instance, so each use keeps its own event name.
            _internalSTEA = new SubscribeToEventAttribute(eventName);
        }

        public IBindAction[] CreateBindActions(SmartMVBinder owner, object[] targetViewObjects, object modelObject, MemberInfo modelMemberInfo, Action<string> errorLogCallback)
        {
            return _internalSTEA.CreateBindActions(owner, targetViewObjects, modelObject, modelMemberInfo, errorLogCallback);
        }

        public IBindAction CreateBindAction(SmartMVBinder owner, object targetViewObject, object modelObject, MemberInfo modelMemberInfo, Action<string> errorLogCallback)
        {
            return _internalSTEA.CreateBindAction(owner, targetViewObject, modelObject, modelMemberInfo, errorLogCallback);
        }
    }
}
