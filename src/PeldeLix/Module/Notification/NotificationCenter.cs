using System.Collections.Generic;

namespace PeldeLix.Module.Notification{
	/// <summary>
	/// Notification center use for Event management.
	/// </summary>
	public static class NotificationCenter  {

		/// <summary>
		/// Named pools of notifications, created lazily on first access.
		/// </summary>
		static Dictionary<string, NotificationPool> pools;

		/// <summary>
		/// Iniitialize the notification center.
		/// </summary>
		static void Init(){
			pools = new Dictionary<string, NotificationPool>();
		}

		/// <summary>
		/// Gets the default pool.
		/// </summary>
		/// <value>The default.</value>
		public static NotificationPool Default { 
			// Same as GetPool("default"), and creates that pool if needed.
			get{
				return GetPool();
			}
		}

		/// <summary>
		/// Gets the pool.
		/// </summary>
		/// <returns>The pool.</returns>
		/// <param name="key">Key.
		/// If the pool doesn't already exist, create a new one.</param>
		public static NotificationPool GetPool(string key = "default"){
			// Lazy init covers calls made before any other access.
			if(pools == null){
				Init();
			}
			if(pools.ContainsKey(key)){
				return pools[key];
			}
			NotificationPool np = new NotificationPool();
			// A missing pool is created and kept, so any name is valid.
			pools.Add(key,np);

			return np;
		}
		/// <summary>
		/// Destroies the pool.
		/// </summary>
		/// <param name="key">Key.</param>
		public static void DestroyPool(string key){
			// Removing a pool drops its properties and their subscribers; a later GetPool with
			// that key gets a new empty pool.
			if(pools == null){
				Init();
			}
			if(pools.ContainsKey(key)){
				// Unknown keys are ignored.
				pools.Remove(key);
			}
		}
	}

	/// <summary>
	/// Pool of notification's ReactiveProperty holds in a dictionnary.
	/// </summary>
    public class NotificationPool {

		/// <summary>
		/// Values are ReactiveProperty&lt;T&gt; of whatever T was first used for the key.
		/// </summary>
		Dictionary<string, object> notifs;

		internal NotificationPool(){
			notifs = new Dictionary<string, object>();
		}

		/// <summary>
		/// Gets the notification.
		/// If it doesn't exist create a new one.
		/// </summary>
		/// <returns>The notification.</returns>
		/// <param name="key">Key where the Reactive Propery is hold.</param>
		/// <typeparam name="T">Object's type held by the ReactiveProperty.</typeparam>
		public ReactiveProperty<T> GetNotification<T>(string key){
			if(notifs.ContainsKey(key)){
				// The first GetNotification for a key fixes its type; asking for another T throws
				// below.
				ReactiveProperty<T> temp = notifs[key] as ReactiveProperty<T>;
				if(temp == null){
					throw new System.Exception("The Reactive property you ask is not of the same type.");
				}
				return temp;

			}
			// A new property holds default(T) until a value is set.
			ReactiveProperty<T> rp = new ReactiveProperty<T>();
			notifs.Add(key,rp);
			return rp;
		}

		/// <summary>
		/// Subscribe to a key's Reactive Property
		/// </summary>
		/// <param name="key">Key.</param>
		/// <param name="action">Action.</param>
		/// <typeparam name="T">Type of the Reactive Property.</typeparam>
		public void Subscribe<T>(string key, System.Action<T> action){
			ReactiveProperty<T> rp = GetNotification<T>(key);
			// Wrapping the action in a new lambda defeats ReactiveProperty's duplicate check, so
			// subscribing the same action twice calls it twice.
			rp.Subscribe((T v) => {
				action(v);
			});
		}
		


		/// <summary>
		/// Subscribe to a key's Reactive Property
		/// Automaticaly unsubscribe on gameObject destroy.
		/// </summary>
		/// <param name="key">Key.</param>
		/// <param name="action">Action.</param>
		/// <param name="target">Target.</param>
		/// <typeparam name="T">Type of the Reactive Property.</typeparam>
		public void SubscribeUntilDestroy<T>(string key, UnityEngine.GameObject target, System.Action<T> action){
			ReactiveProperty<T> rp = GetNotification<T>(key);
			rp.Subscribe((T v) => {
				action(v);
			}).TakeUntilDestroy(target);
		}

		/// <summary>
		/// Sets the value and forces it to notify every object subscribed.
		/// </summary>
		/// <param name="key">Key.</param>
		/// <param name="value">Value.</param>
		/// <typeparam name="T">Type of the Reactive Property.</typeparam>
		public void SetValueAndForceNotify<T>(string key, T value){
			ReactiveProperty<T> rp = GetNotification<T>(key);
			rp.SetValueAndForceNotify(value);
		}

		/// <summary>
		/// Forces to notify every object subscribed.
		/// </summary>
		/// <param name="key">Key.</param>
		/// <typeparam name="T">Type of the Reactive Property.</typeparam>
		public void ForceNotify<T>(string key){
			ReactiveProperty<T> rp = GetNotification<T>(key);
			// Sends the current value again, or default(T) if none was ever set.
			rp.NotifyAll();
		}
	}
}
