using System;
using System.Collections.Generic;
using System.Reflection;

namespace SmartBinder
{
	/// <summary>
	/// Binds a model object to a view: each member of the model carrying a target attribute and an
	/// action attribute gets the bind actions they make (assign a view object, copy a value,
	/// subscribe a handler). Members marked BindIgnore, or with no action attribute, are left alone.
	/// </summary>
	public class SmartMVBinder
	{
		private const BindingFlags MemberFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		private List<IBindAction> _actions = new List<IBindAction>();
		private object _viewRoot;

		public SmartMVBinder()
		{
		}

		/// <summary>
		/// Makes the model's binds to the view, then calls the model's public Binder_OnBindFinished()
		/// if it has one. A member that can't be bound is logged and skipped; false only when the
		/// model or view is missing or the model's type may not be bound.
		/// </summary>
		public bool AddBind(object model, object view)
		{
			if (model == null || view == null)
			{
				LogError("SmartMVBinder: can't bind model [" + model + "] to view [" + view + "]");
				return false;
			}
			if (!IsTypeMembersBindingAllowed(model.GetType()))
			{
				LogError("SmartMVBinder: members of " + model.GetType().Name + " may not be bound");
				return false;
			}
			_viewRoot = view;
			_actions.AddRange(CreateModelBindActions(model, view));
			SmartBinderUtils.CallEvent(model, "Binder_OnBindFinished");
			return true;
		}

		/// <summary>
		/// Makes the binds of every member of a model object (the bound model or a nested one) to
		/// view objects found under viewSubParent; the caller keeps the actions.
		/// </summary>
		public IBindAction[] CreateModelBindActions(object model, object viewSubParent)
		{
			var actions = new List<IBindAction>();
			if (!IsTypeMembersBindingAllowed(model.GetType()))
			{
				LogError("SmartMVBinder: members of " + model.GetType().Name + " may not be bound");
				return actions.ToArray();
			}
			for (Type type = model.GetType(); type != null && type != typeof(object); type = type.BaseType)
			{
				foreach (MemberInfo member in type.GetMembers(MemberFlags))
				{
					AddMemberBindActions(actions, model, member, viewSubParent);
				}
			}
			return actions.ToArray();
		}

		private void AddMemberBindActions(List<IBindAction> actions, object model, MemberInfo member, object viewSubParent)
		{
			if (member.IsDefined(typeof(BindIgnoreAttribute), true))
			{
				return;
			}
			IBindTargetAttribute targetAttribute = null;
			var actionAttributes = new List<IBindActionAttribute>();
			foreach (object attribute in member.GetCustomAttributes(true))
			{
				if (targetAttribute == null && attribute is IBindTargetAttribute)
				{
					targetAttribute = (IBindTargetAttribute)attribute;
				}
				if (attribute is IBindActionAttribute)
				{
					actionAttributes.Add((IBindActionAttribute)attribute);
				}
			}
			if (actionAttributes.Count == 0)
			{
				return;
			}
			// Without a target attribute the view part itself is the target.
			object[] targets = targetAttribute != null ? targetAttribute.GetTargets(viewSubParent, _viewRoot, LogError) : new object[] { viewSubParent };
			if (targets == null)
			{
				return;
			}
			foreach (IBindActionAttribute actionAttribute in actionAttributes)
			{
				IBindAction[] created = actionAttribute.CreateBindActions(this, targets, model, member, LogError);
				if (created != null)
				{
					actions.AddRange(Array.FindAll(created, a => a != null));
				}
			}
		}

		/// <summary>
		/// Runs every bind once: assigns view objects, copies values, leaves subscriptions as they are.
		/// </summary>
		public void UpdateAllBindings()
		{
			foreach (IBindAction action in _actions.ToArray())
			{
				action.UpdateBind();
			}
		}

		/// <summary>
		/// Removes every bind (unsubscribing every handler it subscribed); the binder can bind again.
		/// </summary>
		public void UnbindAll()
		{
			foreach (IBindAction action in _actions)
			{
				action.OnRemove();
			}
			_actions.Clear();
			_viewRoot = null;
		}

		/// <summary>
		/// Receives every bind error; the base keeps none.
		/// </summary>
		protected virtual void LogError(string error)
		{
		}

		/// <summary>
		/// Values, strings and delegates are not models with members to bind.
		/// </summary>
		protected virtual bool IsTypeMembersBindingAllowed(Type type)
		{
			return type != null && !type.IsPrimitive && !type.IsEnum && !type.IsArray && type != typeof(string) && !typeof(Delegate).IsAssignableFrom(type);
		}
	}
}
