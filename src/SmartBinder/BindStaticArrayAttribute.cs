using System;
using System.Reflection;

namespace SmartBinder
{
	/// <summary>
	/// Binds an array member of fixed length element by element: element i is bound as a model of
	/// its own to view object i, so its members find their view objects under that one. Elements
	/// past the view objects stay as they are.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class BindStaticArrayAttribute : Attribute, IBindActionAttribute
	{
		private bool _createMissingElements;

		/// <summary>
		/// With createMissingElements a null element is replaced by a new instance of the element
		/// type before it is bound; without, it is reported and skipped.
		/// </summary>
		public BindStaticArrayAttribute(bool createMissingElements)
		{
			_createMissingElements = createMissingElements;
		}

		public IBindAction[] CreateBindActions(SmartMVBinder owner, object[] targetViewObjects, object modelObject, MemberInfo modelMemberInfo, Action<string> errorLogCallback)
		{
			Array array = SmartBinderUtils.GetFieldOrPropertyObject(modelObject, modelMemberInfo) as Array;
			if (array == null)
			{
				Report(errorLogCallback, "BindStaticArrayAttribute: " + modelObject.GetType().Name + "." + modelMemberInfo.Name + " is not an array or is null");
				return null;
			}
			int count = Math.Min(array.Length, targetViewObjects.Length);
			var actions = new IBindAction[count];
			for (int i = 0; i < count; i++)
			{
				actions[i] = BindElement(owner, array, i, targetViewObjects[i], modelObject, modelMemberInfo, errorLogCallback);
			}
			return Array.FindAll(actions, a => a != null);
		}

		/// <summary>
		/// The single view object is bound to the first element.
		/// </summary>
		public IBindAction CreateBindAction(SmartMVBinder owner, object targetViewObject, object modelObject, MemberInfo modelMemberInfo, Action<string> errorLogCallback)
		{
			IBindAction[] actions = CreateBindActions(owner, new object[] { targetViewObject }, modelObject, modelMemberInfo, errorLogCallback);
			return actions != null && actions.Length > 0 ? actions[0] : null;
		}

		private IBindAction BindElement(SmartMVBinder owner, Array array, int index, object target, object modelObject, MemberInfo modelMemberInfo, Action<string> errorLogCallback)
		{
			if (target == null)
			{
				return null;
			}
			object element = array.GetValue(index);
			if (element == null && _createMissingElements)
			{
				element = Activator.CreateInstance(array.GetType().GetElementType(), true);
				array.SetValue(element, index);
			}
			if (element == null)
			{
				Report(errorLogCallback, "BindStaticArrayAttribute: element " + index + " of " + modelMemberInfo.Name + " is null");
				return null;
			}
			return new ElementAction(new BindActionInfo(modelObject, modelMemberInfo, target), owner.CreateModelBindActions(element, target));
		}

		private static void Report(Action<string> errorLogCallback, string error)
		{
			if (errorLogCallback != null)
			{
				errorLogCallback(error);
			}
		}

		/// <summary>
		/// Holds the binds of one element and passes updates and removal on to them.
		/// </summary>
		private class ElementAction : IBindAction
		{
			private BindActionInfo _info;
			private IBindAction[] _elementActions;

			public ElementAction(BindActionInfo info, IBindAction[] elementActions)
			{
				_info = info;
				_elementActions = elementActions;
			}

			public BindActionInfo GetInfo()
			{
				return _info;
			}

			public void UpdateBind()
			{
				foreach (IBindAction action in _elementActions)
				{
					action.UpdateBind();
				}
			}

			public void OnRemove()
			{
				foreach (IBindAction action in _elementActions)
				{
					action.OnRemove();
				}
			}
		}
	}
}
