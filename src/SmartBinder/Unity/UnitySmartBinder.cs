/*
 * Unity version of SmartMVBinder that also writes errors to the Unity console and refuses member
 * binding for the listed Unity vector and material types.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace SmartBinder.Unity
{
	public class UnitySmartBinder : SmartMVBinder
	{
		protected static List<Type> _restrictedUnityTypes = new List<Type>() 
		{
			typeof(Vector2),
			typeof(Vector3),
			typeof(Vector4),
			typeof(Material)
		};
		
		public UnitySmartBinder()
		{
		}	
		
		protected override void LogError(string error)
		{
			Debug.LogError(error);
			base.LogError(error);
		}
		
		protected override bool IsTypeMembersBindingAllowed(Type type)
		{
			if (!base.IsTypeMembersBindingAllowed(type))
			{
				return false;
			}
			
			// Only exact types match here, so a subclass of Material is not in the list.
			if (_restrictedUnityTypes.Contains(type))
			{
				return false;
			}
			
			return true;
		}
	}
}
