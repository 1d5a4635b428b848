/*
 * Keeps one shared store of save modules keyed by name, each cached locally under USER_DATA_ plus
 * its key. Init creates the instance once and makes sure a ShopModule sits under shop_module.
 * Restore and Cache go through every module. Pull and Push exchange the whole set with the server
 * through optional routes; a pulled answer resets, reloads and re-caches the matching modules.
 */
using PeldeLix.API;
using PeldeLix.API.NET;
using PeldeLix.Libs.JSON;
using PeldeLix.Module.Cache;
using RSG;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PeldeLix.Module.SaveModule
{
	public class PlayerSaves
	{
		public static PlayerSaves Instance
		{
			get;
			private set;
		}

		private static readonly string KEY_CACHE = "USER_DATA";

		public static readonly string SHOPMODULE_KEY = "shop_module";




		private Dictionary<string, SaveModule> modules;

		private string pullRoute;
		private string pushRoute;



		private PlayerSaves()
		{
			DataCache.Initialize();

			modules = new Dictionary<string, SaveModule>();
		}

		public static void Init()
		{
			if (Instance != null)
				return;

			Instance = new PlayerSaves();
		}

		/// <summary>
		/// Does nothing once an instance exists, so routes and modules passed to any later call are
		/// dropped and the first call decides them.
		/// </summary>
		public static void Init(Dictionary<string, SaveModule> modules, string pullRoute = null, string pushRoute = null)
		{
			if (Instance != null)
				return;
			Init();

			Instance.pullRoute = pullRoute;
			Instance.pushRoute = pushRoute;

			foreach (KeyValuePair<string, SaveModule> m in modules)
				Instance.AddModule(m.Key, m.Value);


			bool foundShopModule = false;
			// Only the first ShopModule found is moved to shop_module. The loop breaks right after
			// changing the dictionary, so enumeration never continues over the changed map.
			foreach (KeyValuePair<string, SaveModule> m in Instance.modules)
			{
				if (m.Value is ShopModule)
				{
					foundShopModule = true;

					if (!m.Key.Equals(PlayerSaves.SHOPMODULE_KEY))
					{
						Instance.modules.Remove(m.Key);
						Instance.modules.Add(PlayerSaves.SHOPMODULE_KEY, m.Value);
					}

					break;
				}
			}

			if (!foundShopModule)
			{
				Instance.AddModule(PlayerSaves.SHOPMODULE_KEY, new ShopModule());
			}
		}

		/// <summary>
		/// An existing key keeps its module, and the new one is dropped without error.
		/// </summary>
		public PlayerSaves AddModule(string key, SaveModule module)
		{
			if (!modules.ContainsKey(key))
				modules.Add(key, module);

			return this;
		}

		/// <summary>
		/// Returns null when the key is missing or its module isn't a T.
		/// </summary>
		public T GetModule<T>(string key)
			where T : SaveModule
		{
			SaveModule res;
			if (modules.TryGetValue(key, out res))
				return res as T;

			return null;
		}



		private IPromise<APIResponse> Pull()
		{
			if (this.pullRoute == null)
				return Promise<APIResponse>.Rejected(new Exception("No pull route definied."));

			return Request.Post(pullRoute).Then(response =>
			{
				Init(response.Data);

				return response;
			});
		}

		private IPromise<APIResponse> Push()
		{
			if (this.pushRoute == null)
				return Promise<APIResponse>.Rejected(new Exception("No push route definied."));

			JSONObject data = new JSONObject();
			// The server receives every module's JSON wrapped under user_data.
			data.Add("user_data", ToJSON());

			return Request.Post(pushRoute, data);
		}

		public void Reset(string key)
		{
			SaveModule module;
			if (modules.TryGetValue(key, out module))
				module.Reset();
		}

		/// <summary>
		/// For the key shop_module, this gives USER_DATA_shop_module.
		/// </summary>
		public string GetCacheKey(string key)
		{
			return KEY_CACHE + "_" + key;
		}

		public void Cache()
		{
			foreach (KeyValuePair<string, SaveModule> m in modules)
				m.Value.Cache(GetCacheKey(m.Key));
		}

		/// <summary>
		/// Ignores modules that aren't registered, and caches only under the first key whose module
		/// equals the one given.
		/// </summary>
		public void Cache(SaveModule module)
		{
			if (!modules.ContainsValue(module))
				return;

			foreach (KeyValuePair<string, SaveModule> m in modules)
			{
				if (m.Value.Equals(module))
				{
					m.Value.Cache(GetCacheKey(m.Key));
					break;
				}
			}
		}

		public void Restore(bool forceReset = false)
		{
			foreach (string key in modules.Keys)
				Restore(key, forceReset);
		}

		public void Restore(string key, bool forceReset)
		{
			if (modules.ContainsKey(key))
				modules[key].Restore(GetCacheKey(key), forceReset);
		}

		private void Init(JSONObject json)
		{
			// Only keys that match a registered module are applied; each such module is reset
			// first, then given its own entry, as ToJSON writes it.
			foreach (string key in json.Keys)
			{
				if (modules.ContainsKey(key))
				{
					modules[key].Reset();
					modules[key].Init(json[key].AsObject);
				}
			}

			Cache();
		}

		private JSONObject ToJSON()
		{
			JSONObject json = new JSONObject();
			foreach (KeyValuePair<string, SaveModule> m in modules)
				json.Add(m.Key, m.Value.ToJSON());
			return json;
		}
	}
}
