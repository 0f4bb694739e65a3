/*
 * Binds the marked method to a named event of dfControl components on the listed GameObjects. This
 * lets any control derived from dfControl be used, and the subscription comes from a private
 * SubscribeToEventAttribute.
 */
using System;
using System.Reflection;

namespace SmartBinder.Unity.DFGUI
{
    [AttributeUsage(AttributeTargets.Method)]
    public class BindToControlEventAttribute : BindTargetGameObjectAttribute, IBindActionAttribute
    {
        /// <summary>
        /// Set in the constructor from eventName.
        /// </summary>
        private SubscribeToEventAttribute _internalSTEA;

        /// <summary>
        /// Targets are looked up as dfControl, the common type, so a match does not depend on a
        /// more specific control class.
        /// </summary>
        public BindToControlEventAttribute(string eventName, params string[] gameObjectNames)
            : base(typeof(dfControl), false, gameObjectNames)
        {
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
