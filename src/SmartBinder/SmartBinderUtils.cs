/*
 * Reflection helpers that let the binder treat fields and properties alike for reading, writing
 * and typing, and sort events and delegate-typed members by the signature of their delegate's
 * Invoke method. The delegate helpers build on each other: the two match checks call the
 * return-type and parameter getters, and those fall back to GetFieldOrPropertyType when the member
 * is not an event. Each method returns false or null on a null member rather than throwing, but
 * exceptions from invoked getters, setters and methods still propagate.
 */
using System.Reflection;
using System;

namespace SmartBinder
{
	public static class SmartBinderUtils
	{
		
		/// <summary>
		/// Indexed properties are rejected because they need index arguments to be read or written;
		/// for example, a this[int] indexer has one index parameter, so it returns false.
		/// </summary>
		public static bool IsMemberFieldOrProperty(MemberInfo mi)
		{
			if (mi == null)
			{
				return false;
			}
			
			if (mi.MemberType == MemberTypes.Field) 
			{
				return true;
			}
			
			if (mi.MemberType == MemberTypes.Property) 
			{
				PropertyInfo pi = mi as PropertyInfo;
				return pi.GetIndexParameters().Length == 0;
			}
			
			return false;
		}
		
		public static bool IsMemberEventOrDelegate(MemberInfo mi)
		{
			if (mi == null)
			{
				return false;
			}
			
			if (mi.MemberType == MemberTypes.Event) 
			{
				return true;
			}
			
			// A field or property whose type derives from Delegate, such as an Action<int> field,
			// also counts; a member typed exactly as System.Delegate does not, because
			// IsSubclassOf excludes the type itself.
			Type ft = GetFieldOrPropertyType(mi);
			if (ft != null && ft.IsSubclassOf(typeof(Delegate))) 
			{
				return true;
			}
			
			return false;
		}

		public static Type GetFieldOrPropertyType(MemberInfo mi)
		{
			if (mi == null)
			{
				return null;
			}
			
			if (mi.MemberType == MemberTypes.Property)
			{
				PropertyInfo pi = mi as PropertyInfo;
				return pi.PropertyType;
			}
			
			if (mi.MemberType == MemberTypes.Field)
			{
				FieldInfo fi = mi as FieldInfo;
				return fi.FieldType;
			}

			return null;
		}

		public static object GetFieldOrPropertyObject(object classObj, MemberInfo mi)
		{
			if (mi == null || classObj == null) 
			{
				return null;
			}
			
			if (mi.MemberType == MemberTypes.Property) 
			{
				PropertyInfo pi = mi as PropertyInfo;
				if (pi.GetIndexParameters().Length > 0)
				{
					return null;
				}
				// Passing true also returns non-public getters, so a private get accessor can be
				// read; a write-only property yields null.
				MethodInfo getMethod = pi.GetGetMethod(true);
				if (getMethod == null) 
				{
					return null;
				}
				return getMethod.Invoke(classObj, null);
			}
			
			if (mi.MemberType == MemberTypes.Field) 
			{
				FieldInfo fi = mi as FieldInfo;
				return fi.GetValue(classObj);
			}
			
			return null;
		}

		public static bool SetFieldOrPropertyValue(object classObj, MemberInfo mi, object val)
		{
			if (mi == null || classObj == null) 
			{
				return false;
			}
			
			if (mi.MemberType == MemberTypes.Property) 
			{
				PropertyInfo pi = mi as PropertyInfo;
				// Non-public setters are accepted as well; a get-only property reports false
				// instead of throwing.
				MethodInfo setMethod = pi.GetSetMethod(true);
				if (setMethod == null) 
				{
					return false;
				}
				setMethod.Invoke(classObj, new object[] { val });
				return true;
			}
			
			if (mi.MemberType == MemberTypes.Field) 
			{
				FieldInfo fi = mi as FieldInfo;
				fi.SetValue(classObj, val);
				return true;
			}

			return false;
		}
		
		public static Type GetEventOrDelegateRetType(MemberInfo mi)
		{
			if (mi == null) 
			{
				return null;
			}
			
			if (mi.MemberType == MemberTypes.Event) 
			{
				EventInfo ev = (EventInfo)mi;
				// Every delegate type declares an Invoke method with the delegate's own signature,
				// so its return type is the delegate's return type.
				MethodInfo m = ev.EventHandlerType.GetMethod("Invoke");
				return m.ReturnType;
			} 
			
			Type ft = GetFieldOrPropertyType(mi);
			if (ft != null && ft.IsSubclassOf(typeof(Delegate))) 
			{
				MethodInfo m = ft.GetMethod("Invoke");
				return m.ReturnType;
			}
			
			return null;
		}
		
		public static ParameterInfo[] GetEventOrDelegateParameters(MemberInfo mi)
		{
			if (mi == null) 
			{
				return null;
			}
			
			if (mi.MemberType == MemberTypes.Event) 
			{
				EventInfo ev = (EventInfo)mi;
				MethodInfo m = ev.EventHandlerType.GetMethod("Invoke");
				return m.GetParameters();
			} 
			
			Type ft = GetFieldOrPropertyType(mi);
			if (ft != null && ft.IsSubclassOf(typeof(Delegate))) 
			{
				MethodInfo m = ft.GetMethod("Invoke");
				return m.GetParameters();
			}
			
			return null;
		}
		
		public static ParameterInfo[] GetVoidEventOrDelegateParameters(MemberInfo mi)
		{
			if (mi == null) 
			{
				return null;
			}
			
			if (mi.MemberType == MemberTypes.Event) 
			{
				EventInfo ev = (EventInfo)mi;
				MethodInfo m = ev.EventHandlerType.GetMethod("Invoke");
				
				// A delegate that returns a value yields null here, and the void match check reads
				// that null as no match.
				if (m.ReturnType != typeof(void))
				{
					return null;
				}
					
				return m.GetParameters();
			} 
			
			Type ft = GetFieldOrPropertyType(mi);
			if (ft != null && ft.IsSubclassOf(typeof(Delegate))) 
			{
				MethodInfo m = ft.GetMethod("Invoke");
					
				if (m.ReturnType != typeof(void))
				{
					return null;
				}
					
				return m.GetParameters();
			}
			
			return null;
		}
		
		public static Boolean IsMethodMatchDelegate(MemberInfo methodInfo, MemberInfo delegateOrEventInfo)
		{
			if (methodInfo == null || methodInfo.MemberType != MemberTypes.Method) 
			{
				return false;
			}
			
			MethodInfo mi = (MethodInfo)methodInfo;
			// If the second member is not a delegate, this comparison gets null, which never
			// equals a real return type, so the check fails.
			if (mi.ReturnType != GetEventOrDelegateRetType(delegateOrEventInfo)) 
			{
				return false;	
			}
			
			ParameterInfo[] delegateParams = GetEventOrDelegateParameters(delegateOrEventInfo);
			if (delegateParams == null)
			{
				return false;
			}
			
			ParameterInfo[] methodParams = mi.GetParameters();
			if (delegateParams.Length != methodParams.Length) 
			{
				return false;
			}
			
			// Types must be equal position by position, with no variance or conversion allowed, so
			// a method taking object does not match Action<string>.
			for (int i=0; i < delegateParams.Length; i++)
			{
				if (!delegateParams[i].ParameterType.Equals(methodParams[i].ParameterType)) 
				{
					return false;
				}
			}
			
			return true;
		}

		public static Boolean IsVoidMethodMatchDelegate(MemberInfo methodInfo, MemberInfo delegateOrEventInfo)
		{
			if (methodInfo == null || methodInfo.MemberType != MemberTypes.Method) 
			{
				return false;
			}
			
			MethodInfo mi = (MethodInfo)methodInfo;
			if (mi.ReturnType != typeof(void)) 
			{
				return false;	
			}
			
			// Unlike the general check, this one also rejects non-void delegates, because
			// GetVoidEventOrDelegateParameters returns null for them.
			ParameterInfo[] delegateParams = GetVoidEventOrDelegateParameters(delegateOrEventInfo);
			if (delegateParams == null)
			{
				return false;
			}
			
			ParameterInfo[] methodParams = mi.GetParameters();
			if (delegateParams.Length != methodParams.Length) 
			{
				return false;
			}
			
			for (int i=0; i < delegateParams.Length; i++)
			{
				if (!delegateParams[i].ParameterType.Equals(methodParams[i].ParameterType)) 
				{
					return false;
				}
			}
			
			return true;
		}
		
		public static bool CallEvent(object targetObj, string eventName, params object[] parameters)
		{
			if (targetObj == null)
			{
				return false;
			}
			
			if (string.IsNullOrEmpty(eventName))
			{
				return false;
			}
			
			Type type = targetObj.GetType();
			// The name is looked up as a public method on the runtime type and invoked with the
			// given arguments; if several overloads share the name, GetMethod throws an
			// AmbiguousMatchException.
			MethodInfo mi = type.GetMethod(eventName);
			if (mi == null)
			{
				return false;
			}
			
			mi.Invoke(targetObj, parameters);
			return true;
		}
	}
}
