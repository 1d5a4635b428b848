using System.Collections.Generic;
using UnityEngine;
namespace PeldeLix.Module.Notification{
	/// <summary>
	/// Pairs a subscriber with an optional Unity object that ends the subscription when it is
	/// destroyed.
	/// </summary>
	public class ActionDef<T>{

		internal System.Action<T> Action { get; private set; }
		internal Object Target { get; private set; }
		bool TargetSet;

		internal ActionDef(System.Action<T> action){
			Action = action;
		}

		internal bool IsAlive(){
			// Unity's overloaded null check is true for destroyed objects, so a destroyed target
			// ends the subscription.
			if(TargetSet && Target == null){
				return false;
			}
			return true;
		}

		public void TakeUntilDestroy(Object target){
			TargetSet = true;
			Target = target;
		}
	}

	/// <summary>
	/// Reactive property.
	/// </summary>
	public class ReactiveProperty<T> {

		/// <summary>
		/// Created lazily in Contains, so NotifyAll before any subscription returns early.
		/// </summary>
		List<ActionDef<T>> actions;
		T _value;

		/// <summary>
		/// Initializes a new instance of the <see cref="T:PeldeLix.Module.Notification.ReactiveProperty&lt;T&gt;"/> class.
		/// </summary>
		public ReactiveProperty(){
		}

		/// <summary>
		/// Subscribe to a Reative Property.
		/// Be carefull to give the good type.
		/// </summary>
		/// <returns>An ActionDef object.</returns>
		/// <param name="action">Action.</param>
		public ActionDef<T> Subscribe(System.Action<T> action){
			// An action equal to one already stored returns the existing subscription instead of
			// adding another.
			ActionDef<T> ad = Contains(action);
			if(ad == null){
				ad = new ActionDef<T>(action);
				actions.Add(ad);
			}
			return ad;
		}

		/// <summary>
		/// Sets the value and force to notify every object subscribed.
		/// </summary>
		/// <param name="value">The awaited value.</param>
		public void SetValueAndForceNotify(T value){
			// Notifies even when the value is unchanged.
			_value = value;
			NotifyAll();
		}

		/// <summary>
		/// Contains the specified action.
		/// </summary>
		/// <returns>The contains.</returns>
		/// <param name="action">Action.</param>
		ActionDef<T> Contains(System.Action<T> action){
			if(actions == null){
				actions = new List<ActionDef<T>>();
			}

			foreach(ActionDef<T> a in actions){
				if(a.Action.Equals(action)){
					return a;
				}
			}
			return null;
		}

		internal void NotifyAll(){
			if(actions == null || actions.Count == 0){
				return;
			}

			// Iterates backwards so removing dead subscriptions does not skip entries; subscribers
			// are called newest first.
			for(int i = actions.Count-1; i >= 0; --i){
				if(!actions[i].IsAlive()){
					// Remove(actions[i]) drops the first equal element, which is this one since
					// each action is stored once.
					actions.Remove(actions[i]);
				}else{
					actions[i].Action(_value);
				}
			}
		}
	}
}
