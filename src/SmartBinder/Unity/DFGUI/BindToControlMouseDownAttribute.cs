/*
 * Binds the marked method to the "MouseDown" event of dfControl components on the named
 * GameObjects. The subscription is built by a private SubscribeToEventAttribute fixed to that
 * event.
 */
using System;
using System.Reflection;

namespace SmartBinder.Unity.DFGUI
{
    [AttributeUsage(AttributeTargets.Method)]
    public class BindToControlMouseDownAttribute : BindTargetGameObjectAttribute, IBindActionAttribute
    {
        /// <summary>
        /// The event name is fixed at field initialisation, so no constructor body is needed.
        /// </summary>
        private SubscribeToEventAttribute _internalSTEA = new SubscribeToEventAttribute("MouseDown");

        /// <summary>
        /// With no names, an empty array goes to the base.
        /// </summary>
        public BindToControlMouseDownAttribute(params string[] gameObjectNames)
            : base(typeof(dfControl), false, gameObjectNames)
        {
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
