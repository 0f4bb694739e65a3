using System;
using System.Reflection;

namespace SmartBinder
{
	/// <summary>
	/// Subscribes the model's method to the named event of each view object, once, when the bind
	/// is made; the method must match the event's handler exactly. UnbindAll unsubscribes it.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class SubscribeToEventAttribute : BindActionAttribute
	{
		private string _eventName;

		public SubscribeToEventAttribute(string eventName)
		{
			_eventName = eventName;
		}

		public override IBindAction CreateBindAction(SmartMVBinder owner, object targetViewObject, object modelObject, MemberInfo modelMemberInfo, Action<string> errorLogCallback)
		{
			var info = new BindActionInfo(modelObject, modelMemberInfo, targetViewObject);
			EventInfo ev = targetViewObject.GetType().GetEvent(_eventName);
			if (ev == null)
			{
				Report(errorLogCallback, "SubscribeToEventAttribute: no event [" + _eventName + "] in " + info);
				return null;
			}
			if (!SmartBinderUtils.IsVoidMethodMatchDelegate(modelMemberInfo, ev))
			{
				Report(errorLogCallback, "SubscribeToEventAttribute: method doesn't match event [" + _eventName + "] in " + info);
				return null;
			}
			Delegate handler = Delegate.CreateDelegate(ev.EventHandlerType, modelObject, (MethodInfo)modelMemberInfo);
			ev.AddEventHandler(targetViewObject, handler);
			return new EventAction(info, ev, handler);
		}

		private class EventAction : IBindAction
		{
			private BindActionInfo _info;
			private EventInfo _event;
			private Delegate _handler;

			public EventAction(BindActionInfo info, EventInfo ev, Delegate handler)
			{
				_info = info;
				_event = ev;
				_handler = handler;
			}

			public BindActionInfo GetInfo()
			{
				return _info;
			}

			/// <summary>
			/// The subscription was made once; updating must not stack it.
			/// </summary>
			public void UpdateBind()
			{
			}

			public void OnRemove()
			{
				_event.RemoveEventHandler(_info.viewObject, _handler);
			}
		}
	}
}
