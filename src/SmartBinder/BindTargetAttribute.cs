using System;

namespace SmartBinder
{
	/// <summary>
	/// Chooses the view objects a member binds to, under the view part its model is bound to.
	/// </summary>
	public abstract class BindTargetAttribute : Attribute, IBindTargetAttribute
	{
		/// <summary>
		/// Returns null when nothing can be bound; every failure is reported to errorLogCallback.
		/// </summary>
		public abstract object[] GetTargets(object viewSubParent, object viewRoot, Action<string> errorLogCallback);
	}
}
