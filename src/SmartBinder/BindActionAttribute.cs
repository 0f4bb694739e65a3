using System;
using System.Collections.Generic;
using System.Reflection;

namespace SmartBinder
{
	/// <summary>
	/// Base of the action attributes that make one action per view object; a null view object
	/// (already reported by the target lookup) or a failed action is skipped.
	/// </summary>
	public abstract class BindActionAttribute : Attribute, IBindActionAttribute
	{
		public IBindAction[] CreateBindActions(SmartMVBinder owner, object[] targetViewObjects, object modelObject, MemberInfo modelMemberInfo, Action<string> errorLogCallback)
		{
			var actions = new List<IBindAction>();
			foreach (object target in targetViewObjects)
			{
				IBindAction action = target != null ? CreateBindAction(owner, target, modelObject, modelMemberInfo, errorLogCallback) : null;
				if (action != null)
				{
					actions.Add(action);
				}
			}
			return actions.ToArray();
		}

		public abstract IBindAction CreateBindAction(SmartMVBinder owner, object targetViewObject, object modelObject, MemberInfo modelMemberInfo, Action<string> errorLogCallback);

		protected static void Report(Action<string> errorLogCallback, string error)
		{
			if (errorLogCallback != null)
			{
				errorLogCallback(error);
			}
		}
	}
}
