/*
 * Binds one model field or property to a named variable of each view object. The view variable is
 * looked up once, when the bind is made, and the types are checked then. After that each
 * UpdateBind copies the current value in one direction, reading it fresh on every call.
 */
using System;
using System.Reflection;

namespace SmartBinder
{
	/// <summary>
	/// Copies a value between the model's field or property and the view object's variable of the
	/// given name on each UpdateBind: Write sends the model's value to the view, Read takes the
	/// view's value into the model.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class BindToVarAttribute : BindActionAttribute
	{
		private string _varName;
		private VarBindDirection _direction;

		public BindToVarAttribute(string varName, VarBindDirection direction)
		{
			_varName = varName;
			_direction = direction;
		}

		public override IBindAction CreateBindAction(SmartMVBinder owner, object targetViewObject, object modelObject, MemberInfo modelMemberInfo, Action<string> errorLogCallback)
		{
			var info = new BindActionInfo(modelObject, modelMemberInfo, targetViewObject);
			// Public and non-public instance fields and properties of the view object's runtime
			// type can be found, and when several members share the name the first one returned is
			// used.
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			MemberInfo[] vars = targetViewObject.GetType().GetMember(_varName, MemberTypes.Field | MemberTypes.Property, flags);
			MemberInfo viewVar = vars.Length > 0 ? vars[0] : null;
			// Both ends must be a field or a property; otherwise the bind is reported and no
			// action is made.
			if (!SmartBinderUtils.IsMemberFieldOrProperty(viewVar) || !SmartBinderUtils.IsMemberFieldOrProperty(modelMemberInfo))
			{
				Report(errorLogCallback, "BindToVarAttribute: no variable [" + _varName + "] to bind in " + info);
				return null;
			}
			// The direction picks the source and the destination. For example, Write reads the
			// model member and writes the view variable.
			MemberInfo from = _direction == VarBindDirection.Write ? modelMemberInfo : viewVar;
			MemberInfo to = _direction == VarBindDirection.Write ? viewVar : modelMemberInfo;
			// The destination's type must accept the source's type. A Write from an int model
			// field to an object view variable passes, but a Read from that object variable into
			// the int field is refused.
			if (!SmartBinderUtils.GetFieldOrPropertyType(to).IsAssignableFrom(SmartBinderUtils.GetFieldOrPropertyType(from)))
			{
				Report(errorLogCallback, "BindToVarAttribute: types of [" + _varName + "] don't match in " + info);
				return null;
			}
			return new VarAction(info, viewVar, _direction);
		}

		/// <summary>
		/// Holds the view variable resolved at bind time, so each update copies without another
		/// lookup by name.
		/// </summary>
		private class VarAction : IBindAction
		{
			private BindActionInfo _info;
			private MemberInfo _viewVar;
			private VarBindDirection _direction;

			public VarAction(BindActionInfo info, MemberInfo viewVar, VarBindDirection direction)
			{
				_info = info;
				_viewVar = viewVar;
				_direction = direction;
			}

			public BindActionInfo GetInfo()
			{
				return _info;
			}

			/// <summary>
			/// Nothing is cached between calls: each update copies whatever value the source holds
			/// right then.
			/// </summary>
			public void UpdateBind()
			{
				if (_direction == VarBindDirection.Write)
				{
					object val = SmartBinderUtils.GetFieldOrPropertyObject(_info.modelObject, _info.modelMemberInfo);
					SmartBinderUtils.SetFieldOrPropertyValue(_info.viewObject, _viewVar, val);
				}
				else
				{
					object val = SmartBinderUtils.GetFieldOrPropertyObject(_info.viewObject, _viewVar);
					SmartBinderUtils.SetFieldOrPropertyValue(_info.modelObject, _info.modelMemberInfo, val);
				}
			}

			public void OnRemove()
			{
			}
		}
	}
}
