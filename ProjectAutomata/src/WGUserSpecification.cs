/*
 * Pairs a composition with callbacks keyed by operation type, which Override runs on a given
 * operation.
 */
using System;
using System.Collections.Generic;
using Object = UnityEngine.Object;

namespace ProjectAutomata
{
	public class WGUserSpecification 
	{
		public WGComposition composition { get; }

		public WGUserSpecification(WGComposition composition)
		{
			this.composition = composition;
		}

		readonly Dictionary<Type, Action<WGOperation>> _overrideActions = new Dictionary<Type, Action<WGOperation>>();

		public void RegisterOverride<T>(Action<T> overrideAction) where T : WGOperation
		{
			// A second registration for the same type chains after the first, so both run in
			// order.
			if (_overrideActions.TryGetValue(typeof(T), out var existingAction)) 
			{
				existingAction += operation => overrideAction((T) operation);
			}
			else 
			{
				existingAction = operation => overrideAction((T) operation);
			}

			_overrideActions[typeof(T)] = existingAction;
		}

		public void Override(WGOperation operation) 
		{
			// The lookup uses the exact runtime type, so subclasses of a registered type get no
			// callback.
			if (_overrideActions.TryGetValue(operation.GetType(), out var action)) 
			{
				action(operation);
			}
		}
  
	}
}
