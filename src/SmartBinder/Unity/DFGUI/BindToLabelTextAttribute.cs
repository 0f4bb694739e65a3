/*
 * Binds a field or property to the Text member of dfLabel components on the named GameObjects. It
 * uses a BindToVarAttribute with VarBindDirection.Write, and both bind-action factories pass
 * through to that instance.
 */
using System;
using System.Reflection;

namespace SmartBinder.Unity.DFGUI
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class BindToLabelTextAttribute : BindTargetGameObjectAttribute, IBindActionAttribute
    {
        /// <summary>
        /// Set in the constructor to the "Text" member with the Write direction.
        /// </summary>
        private BindToVarAttribute _internalBTVA;

        public BindToLabelTextAttribute(params string[] gameObjectNames)
            : base(typeof(dfLabel), false, gameObjectNames)
        {
            // Write is the only direction used here, so this attribute sets the label text from
            // the bound member.
            _internalBTVA = new BindToVarAttribute("Text", VarBindDirection.Write);
        }

        public IBindAction[] CreateBindActions(SmartMVBinder owner, object[] targetViewObjects, object modelObject, MemberInfo modelMemberInfo, Action<string> errorLogCallback)
        {
            return _internalBTVA.CreateBindActions(owner, targetViewObjects, modelObject, modelMemberInfo, errorLogCallback);
        }

        public IBindAction CreateBindAction(SmartMVBinder owner, object targetViewObject, object modelObject, MemberInfo modelMemberInfo, Action<string> errorLogCallback)
        {
            return _internalBTVA.CreateBindAction(owner, targetViewObject, modelObject, modelMemberInfo, errorLogCallback);
        }
    }
}
