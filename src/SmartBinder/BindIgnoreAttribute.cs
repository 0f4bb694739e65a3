using System;

namespace SmartBinder
{
	/// <summary>
	/// The binder leaves a member marked with this alone.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
	public class BindIgnoreAttribute : Attribute
	{
	}
}
