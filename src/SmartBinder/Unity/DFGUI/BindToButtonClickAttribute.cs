/*
 * Binds the marked method to the "Click" event of dfButton components found on the named
 * GameObjects. Subscribing is done by a private SubscribeToEventAttribute fixed to that event
 * name.
 */
using System;
using System.Reflection;

namespace SmartBinder.Unity.DFGUI
{
    [AttributeUsage(AttributeTargets.Method)]
    public class BindToButtonClickAttribute : BindTargetGameObjectAttribute, IBindActionAttribute
    {
        /// <summary>
        /// The event name is fixed here, so this attribute takes only GameObject names.
        /// </summary>
        private SubscribeToEventAttribute _internalSTEA = new SubscribeToEventAttribute("Click");

        /// <summary>
        /// Targets are looked up as dfButton, and false is passed as the base's second argument.
        /// </summary>
        public BindToButtonClickAttribute(params string[] gameObjectNames)
            : base(typeof(dfButton), false, gameObjectNames)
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
