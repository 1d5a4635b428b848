using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PeldeLix.API;
using PeldeLix.API.NET;
using PeldeLix.Module.Cache;
using PeldeLix.Tools.Unity;
using RSG;
using UnityEngine;

namespace PeldeLix.Module.ShopOnline {

	/// <summary>
	/// Lazily created singleton, reached through the Instance static property. On creation it clears the
	/// asset bundle cache when the application version has changed, then loads all products with their ownership.
	/// </summary>
	public class ShopManager<T> where T : Product {
		private static ShopManager<T> _instance;
		public static ShopManager<T> Instance {
			get {
				if (_instance == null)
					_instance = new ShopManager<T> ();
				return _instance;
			}
		}

		/// <summary>
		/// Set only after products have loaded; callers that need the shop should wait on it.
		/// </summary>
		public bool isReady;

		private ShopManager(){
			CategorizedProducts = new Dictionary<string, List<T>> ();
			ActivatedCategorizedProducts = new Dictionary<string, List<T>> ();
			// Construction starts a coroutine, so the instance is returned before products are
			// loaded.
			MainThreadExecutor.executeCoroutine (TestActualVersion ());
		}

		/// <summary>
		/// Collection of all products, categorized.
		/// </summary>
		/// <value>The products.</value>
		public Dictionary<string, List<T>> CategorizedProducts { get; private set; }

		public Dictionary<string, List<T>> ActivatedCategorizedProducts { get; private set; }


		/// <summary>
		/// This empty function is to just call the static property Instance and initialize the object in case something in the game
		/// needs to know when the shop manager is ready before loading the shop.
		/// </summary>
		public static void Init() {
			_ = Instance;
		}

		private IEnumerator TestActualVersion() {
			// Waits in 10 ms steps until both caches report ready.
			while (!Caching.ready || !DataCache.IsInitiliazed)
				yield return new WaitForSeconds (0.01f);

			string version = UnityEngine.Application.version;
			string oldVersion = DataCache.GetString ("AssetVersion");
			// A missing or different stored version clears Unity's asset bundle cache, then
			// records the current version so the clear happens once per version.
			if (oldVersion == null || !string.Equals (version, oldVersion)) {
				Caching.ClearCache ();
				DataCache.CacheValue (version, "AssetVersion", -1, TIME_UNIT.Milliseconds);
			}
			yield return null;


			ShopAPI.GetAllProducts<T> (true).Then ((Dictionary<string, List<T>> dictionary) => {
				CategorizedProducts = dictionary;
				isReady = true;
			});
		}

		/// <summary>
		/// Downloads the asset bundles of every product.
		/// </summary>
		public IPromise<IEnumerable<AssetBundle>> PreloadAllAssetBundles() {
			// Uses whatever CategorizedProducts holds now; called before isReady it preloads
			// nothing.
			List<IPromise<AssetBundle>> promises = new List<IPromise<AssetBundle>> ();
			foreach (List<T> list in CategorizedProducts.Values) {
				foreach (T p in list)
					promises.Add(p.GetAsset<ShopAsset>().AssetBundle);
			}
			// Resolves once every download succeeds; one failed bundle rejects the whole promise.
			return Promise<AssetBundle>.All (promises.ToArray());
		}
	}

}
