/*
 * Marks a field or property to receive Transform components from one or more named GameObjects.
 * The base is fixed to the Transform type, and bind-action creation goes to a private
 * AssignByTargetAttribute.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace SmartBinder.Unity
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class BindGetTransformAttribute : BindTargetGameObjectAttribute, IBindActionAttribute
    {
        private AssignByTargetAttribute _internalABTA = new AssignByTargetAttribute();

        /// <summary>
        /// Because of params, the names can be written inline, and zero names gives an empty array;
        /// false is passed as the base's second argument.
        /// </summary>
        public BindGetTransformAttribute(params string[] gameObjectNames)
            : base(typeof(Transform), false, gameObjectNames)
        {
        }

        public IBindAction[] CreateBindActions(SmartMVBinder owner, object[] targetViewObjects, object modelObject, MemberInfo modelMemberInfo, Action<string> errorLogCallback)
        {
            return _internalABTA.CreateBindActions(owner, targetViewObjects, modelObject, modelMemberInfo, errorLogCallback);
        }

        /// <summary>
        /// Returns the base result unchanged, so target lookup is the same as in
        /// BindTargetGameObjectAttribute.
        /// </summary>
        public override object[] GetTargets(object viewSubParent, object viewRoot, Action<string> errorLogCallback)
        {
            return base.GetTargets(viewSubParent, viewRoot, errorLogCallback);
        }

        public IBindAction CreateBindAction(SmartMVBinder owner, object targetViewObject, object modelObject, MemberInfo modelMemberInfo, Action<string> errorLogCallback)
        {
            return _internalABTA.CreateBindAction(owner, targetViewObject, modelObject, modelMemberInfo, errorLogCallback);
        }
    }
}
