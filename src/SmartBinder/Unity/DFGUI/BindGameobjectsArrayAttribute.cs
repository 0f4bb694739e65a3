/*
 * Marks a field to be bound to a numbered series of GameObjects that share a component type. The
 * constructor turns one base name and a count into a name list, and the bind actions come from a
 * BindStaticArrayAttribute built with true.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace SmartBinder.Unity.DFGUI
{
    [AttributeUsage(AttributeTargets.Field)]
    public class BindGameobjectsArrayAttribute : BindTargetGameObjectAttribute, IBindActionAttribute
    {
        private BindStaticArrayAttribute _internalBSAA;

        /// <summary>
        /// The base gets null for names because the list is built here into the inherited
        /// _gameObjectNames.
        /// </summary>
        public BindGameobjectsArrayAttribute(Type componentType, string baseObjectName, int objectsCount)
            : base(componentType, false, null)
        {
            // An empty base name or a count below 1 is logged to the Unity console, and the
            // constructor stops there.
            if (string.IsNullOrEmpty(baseObjectName))
            {
                Debug.LogError("baseObjectName is null or empty");
                return;
            }
            if (objectsCount <= 0)
            {
                Debug.LogError("objectsCount must be greater than 0");
                return;
            }
            // The first name has no suffix, and the later ones get their 1-based position; for
            // example "Slot" with 3 gives "Slot", "Slot2", "Slot3".
            _gameObjectNames = new string[objectsCount];
            _gameObjectNames[0] = baseObjectName;
            for (int i = 1; i < objectsCount; i++)
            {
                _gameObjectNames[i] = baseObjectName + (i + 1);
            }
            _internalBSAA = new BindStaticArrayAttribute(true);
        }

        public IBindAction[] CreateBindActions(SmartMVBinder owner, object[] targetViewObjects, object modelObject, MemberInfo modelMemberInfo, Action<string> errorLogCallback)
        {
            return _internalBSAA.CreateBindActions(owner, targetViewObjects, modelObject, modelMemberInfo, errorLogCallback);
        }

        public IBindAction CreateBindAction(SmartMVBinder owner, object targetViewObject, object modelObject, MemberInfo modelMemberInfo, Action<string> errorLogCallback)
        {
            return _internalBSAA.CreateBindAction(owner, targetViewObject, modelObject, modelMemberInfo, errorLogCallback);
        }
    }
}
