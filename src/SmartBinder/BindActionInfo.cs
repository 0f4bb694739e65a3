using System.Reflection;

namespace SmartBinder
{
	/// <summary>
	/// What one bind action joins: a member of a model object and a view object.
	/// </summary>
	public class BindActionInfo
	{
		public BindActionInfo(object modelObject, MemberInfo modelMemberInfo, object viewObject)
		{
			this.modelObject = modelObject;
			this.modelMemberInfo = modelMemberInfo;
			this.viewObject = viewObject;
		}

		public object modelObject { get; private set; }
		public MemberInfo modelMemberInfo { get; private set; }
		public object viewObject { get; private set; }

		public override string ToString()
		{
			return modelObject.GetType().Name + "." + modelMemberInfo.Name + " <-> [" + viewObject + "]";
		}
	}
}
