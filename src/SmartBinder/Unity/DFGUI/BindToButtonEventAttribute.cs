/*
 * Binds the marked method to any named event of dfButton components on the given GameObjects. The
 * event name is passed to a private SubscribeToEventAttribute, which builds the subscription
 * actions.
 */
using System;
using System.Reflection;

namespace SmartBinder.Unity.DFGUI
{
    [AttributeUsage(AttributeTargets.Method)]
    public class BindToButtonEventAttribute : BindTargetGameObjectAttribute, IBindActionAttribute
    {
        /// <summary>
        /// Created in the constructor, because the event name is known only there.
        /// </summary>
        private SubscribeToEventAttribute _internalSTEA;

        /// <summary>
        /// eventName comes first because the params names must be the last parameter.
        /// </summary>
        public BindToButtonEventAttribute(string eventName, params string[] gameObjectNames)
            : base(typeof(dfButton), false, gameObjectNames)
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
