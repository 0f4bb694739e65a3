/*
 * Resolves binding targets in a Unity scene hierarchy: GetTargets collects GameObjects found by
 * name under the given parent, or the parent itself when no names were given. It can then swap
 * each GameObject for a component of the configured type, adding that component when allowed.
 * Lookup failures are reported through the optional callback and skipped rather than stopping the
 * search.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace SmartBinder.Unity
{
	[AttributeUsage(AttributeTargets.All)]
	public class BindTargetGameObjectAttribute : BindTargetAttribute
	{
		protected string[] _gameObjectNames;	
		protected Type _componentType;
		/// <summary>
		/// Stays false unless one of the constructors taking the flag sets it, so by default a
		/// missing component is only logged.
		/// </summary>
		protected bool _createComponentIfMissed;

		public BindTargetGameObjectAttribute(params string[] gameObjectNames)
		{
			_gameObjectNames = gameObjectNames;
			_componentType = null;
		}
		
		public BindTargetGameObjectAttribute(Type componentType, params string[] gameObjectNames)
		{
			_gameObjectNames = gameObjectNames;
			_componentType = componentType;
		}

		public BindTargetGameObjectAttribute(Type componentType, bool createComponentIfMissed, params string[] gameObjectNames)
		{
			_gameObjectNames = gameObjectNames;
			_componentType = componentType;
			_createComponentIfMissed = createComponentIfMissed;
		}

		public BindTargetGameObjectAttribute(Type componentType, bool createComponentIfMissed)
		{
			_gameObjectNames = null;
			_componentType = componentType;
			_createComponentIfMissed = createComponentIfMissed;
		}
		
		private Transform FindGameObject(Transform parent, string name)
		{
			// Only the first slash splits the path: "Panel/Button/Label" finds a transform named
			// Panel anywhere below the parent, then resolves "Button/Label" relative to it with
			// Transform.Find. A leading slash (index 0) leaves the whole string as the name.
			int ind = name.IndexOf('/');
			string parentName = ind > 0 ? name.Substring(0, ind) : name;
			string childName = ind > 0 ? name.Substring(ind + 1, name.Length - (ind + 1)) : null;
			
			// search in child hierarhy
			Transform[] children = parent.GetComponentsInChildren<Transform>();
			// GetComponentsInChildren includes the parent itself and, by default, only active
			// objects; when names repeat, the first match in the returned order wins.
			foreach (Transform child in children)
			{
				if (child.name.Equals(parentName)) 
				{
					if (string.IsNullOrEmpty(childName)) 
					{
						return child;
					}
					return child.Find(childName);
				}
			}
			
			return null;
		}

		public override object[] GetTargets(object viewSubParent, object viewRoot, Action<string> errorLogCallback)
		{
			GameObject parentGameObj = viewSubParent as GameObject;
			
			if (parentGameObj == null)
			{
				if (errorLogCallback != null)
				{
					errorLogCallback("BindTargetGameObjectAttribute: viewSubParent [" + viewSubParent + "] is not Unity GameObject");
				}
				return null;
			}
			
			var list = new List<object>();
			
			if (_gameObjectNames != null && _gameObjectNames.Length > 0) 
			{
				foreach (string name in _gameObjectNames)
				{
					Transform t = FindGameObject(parentGameObj.transform, name);
					if (t == null)
					{
						if (errorLogCallback != null)
						{
							errorLogCallback("BindTargetGameObjectAttribute: GameObject [" + name + "] not found in hierarhy started from [" + parentGameObj + "]");
						}
						// A name that is not found is skipped, so the result can hold fewer
						// entries than the names given.
						continue;
					}
						
					list.Add(t.gameObject);
				}
			} 
			else 
			{
				list.Add(parentGameObj);
			}

			if (_componentType != null) 
			{
				// Each collected GameObject is replaced by its component, keeping the order of the
				// names.
				var tmpList = list;
				list = new List<object>();
				
				foreach (var o in tmpList) 
				{
					GameObject go = o as GameObject;

					var comp = go.GetComponent(_componentType);
					if (comp == null) 
					{
						if (!_createComponentIfMissed)
						{
							if (errorLogCallback != null)
							{
								errorLogCallback("BindTargetGameObjectAttribute: Component [" + _componentType.Name + "] not found in GameObject [" + go + "]");
							}
						}
						else
						{
							comp = go.AddComponent(_componentType);
						}
					}
					
					list.Add(comp);
				}				
			}
			
			return list.ToArray();
		}
	}
}
