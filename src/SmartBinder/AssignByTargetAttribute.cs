using System;
using System.Reflection;

namespace SmartBinder
{
	/// <summary>
	/// Fills the model's field or property with the view object itself (a component, object or
	/// transform), on every UpdateBind, so a re-bind overwrites what an old view left there.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class AssignByTargetAttribute : BindActionAttribute
	{
		public override IBindAction CreateBindAction(SmartMVBinder owner, object targetViewObject, object modelObject, MemberInfo modelMemberInfo, Action<string> errorLogCallback)
		{
			var info = new BindActionInfo(modelObject, modelMemberInfo, targetViewObject);
			Type memberType = SmartBinderUtils.GetFieldOrPropertyType(modelMemberInfo);
			if (memberType == null || !memberType.IsInstanceOfType(targetViewObject))
			{
				Report(errorLogCallback, "AssignByTargetAttribute: can't assign " + info);
				return null;
			}
			return new AssignAction(info);
		}

		private class AssignAction : IBindAction
		{
			private BindActionInfo _info;

			public AssignAction(BindActionInfo info)
			{
				_info = info;
			}

			public BindActionInfo GetInfo()
			{
				return _info;
			}

			public void UpdateBind()
			{
				SmartBinderUtils.SetFieldOrPropertyValue(_info.modelObject, _info.modelMemberInfo, _info.viewObject);
			}

			public void OnRemove()
			{
			}
		}
	}
}
