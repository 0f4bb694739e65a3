/*
 * Contracts for binding view objects to model members: a target attribute finds view objects under
 * a view root, and an action attribute turns them plus a model member into bind actions owned by a
 * SmartMVBinder, with errors passed as strings to a callback.
 */
using System;
using System.Reflection;

namespace SmartBinder
{
	public interface IBindAction
	{
		BindActionInfo GetInfo();
		void UpdateBind();
		void OnRemove();
	}

	public interface IBindActionAttribute
	{
		IBindAction[] CreateBindActions(SmartMVBinder owner, object[] targetViewObjects, object modelObject, MemberInfo modelMemberInfo, Action<string> errorLogCallback);
		IBindAction CreateBindAction(SmartMVBinder owner, object targetViewObject, object modelObject, MemberInfo modelMemberInfo, Action<string> errorLogCallback);
	}

	public interface IBindTargetAttribute
	{
		object[] GetTargets(object viewSubParent, object viewRoot, Action<string> errorLogCallback);
	}

	public enum VarBindDirection
	{
		Read,
		Write
	}
}
