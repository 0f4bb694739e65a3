/*
 * Marks a field or property to be filled with a component found on the view, chosen by component
 * type and optionally by GameObject name. The base class selects the targets, and building the
 * bind actions is passed unchanged to a private AssignByTargetAttribute.
 */
using System;
using System.Reflection;

namespace SmartBinder.Unity
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class BindGetComponentAttribute : BindTargetGameObjectAttribute, IBindActionAttribute
    {
        /// <summary>
        /// One AssignByTargetAttribute per attribute instance, which receives both CreateBindAction
        /// calls below.
        /// </summary>
        private AssignByTargetAttribute _internalABTA = new AssignByTargetAttribute();

        /// <summary>
        /// Wraps the single name in a one-element array, so the base searches only that GameObject.
        /// </summary>
        public BindGetComponentAttribute(Type componentType, string gameObjectName)
            : base(componentType, new string[] { gameObjectName })
        {
        }

        /// <summary>
        /// The form with no name passes false as the base's second argument.
        /// </summary>
        public BindGetComponentAttribute(Type componentType)
            : base(componentType, false)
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
