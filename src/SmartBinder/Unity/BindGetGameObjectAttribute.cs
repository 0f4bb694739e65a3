/*
 * Marks a field or property to receive a GameObject picked by name. The base class does the
 * lookup, and both bind-action factories are handed unchanged to a private
 * AssignByTargetAttribute.
 */
using System;
using System.Reflection;

namespace SmartBinder.Unity
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class BindGetGameObjectAttribute : BindTargetGameObjectAttribute, IBindActionAttribute
    {
        /// <summary>
        /// The delegate instance that builds the bind actions for this attribute.
        /// </summary>
        private AssignByTargetAttribute _internalABTA = new AssignByTargetAttribute();

        /// <summary>
        /// The single name becomes a one-element name array for the base lookup.
        /// </summary>
        public BindGetGameObjectAttribute(string gameObjectName)
            : base(new string[] { gameObjectName })
        {
        }

        public IBindAction[] CreateBindActions(SmartMVBinder owner, object[] targetViewObjects, object modelObject, MemberInfo modelMemberInfo, Action<string> errorLogCallback)
        {
            return _internalABTA.CreateBindActions(owner, targetViewObjects, modelObject, modelMemberInfo, errorLogCallback);
        }

        public IBindAction CreateBindAction(SmartMVBinder owner, object targetViewObject, object modelObject, MemberInfo modelMemberInfo, Action<string> errorLogCallback)
        {
            return _internalABTA.CreateBindAction(owner, targetViewObject, modelObject, modelMemberInfo, errorLogCallback);
        }
    }
}
