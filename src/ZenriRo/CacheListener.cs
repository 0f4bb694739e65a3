/*
 * Relays this component's Unity OnEnable and OnDisable messages to subscribers through two events.
 */
using System;

using UnityEngine;

namespace ZenriRo
{
	public class CacheListener : MonoBehaviour
	{
		public event Action onEnable = delegate {};
		public event Action onDisable = delegate {};
		
		void OnDisable()
		{
			onDisable();
		}
		
		void OnEnable()
		{
			onEnable();
		}
	}
}
