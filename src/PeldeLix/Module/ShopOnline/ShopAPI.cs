/*
 * Wraps the shop server routes for listing products (all, by category, by category and level,
 * owned, and owned and activated), fetching one product, and buying, activating or using a
 * product. Each listing posts to its route and builds one T per JSON node by creating it with
 * Activator and calling Init, so T needs a public parameterless constructor. Only GetAllProducts
 * caches its result; every other call posts to the server each time.
 */
using System;
using System.Collections.Generic;
using RSG;
using PeldeLix.API;
using PeldeLix.Libs.JSON;
using PeldeLix.API.NET;
using PeldeLix.Module.Cache;

namespace PeldeLix.Module.ShopOnline {
	public static class ShopAPI {

		/// <summary>
		/// Separate keys keep the ownership variant and the plain variant from ever being served
		/// each other's cached result.
		/// </summary>
		private static readonly string Key_AllProducts = "SHOP_ALLPRODUCT";
		private static readonly string Key_AllProductsOwnership = "SHOP_ALLPRODUCT_OWNERSHIP";

		public static IPromise<Dictionary<string, List<T>>> GetAllProducts<T>(bool withOwnership) where T : Product {
			string cacheKey = withOwnership ? Key_AllProductsOwnership : Key_AllProducts;
			// A non-null cache result resolves at once with no request; a null result falls
			// through to the server.
			Dictionary<string, List<T>> dictionary = DataCache.GetListedDictionary<T> (cacheKey);
			if (dictionary != null)
				return Promise<Dictionary<string, List<T>>>.Resolved (dictionary);
			
			// The route gains "/ownership" when withOwnership is true; no request body is sent.
			return Request.Post ("/shop/product/get/all" + (withOwnership ? "/ownership" : string.Empty) , null, true).Then((APIResponse response) => {
				// The response maps each category name to an array of product objects, and each
				// array becomes one list under that same name.
				JSONObject products = response.Data ["products"].AsObject;
				Dictionary<string, List<T>> toReturn = new Dictionary<string, List<T>>();

				foreach (string category in products.Keys) {
					List<T> list = new List<T> ();
					foreach (JSONNode node in products[category].AsArray.Children) {
						T product = Activator.CreateInstance<T> ();
						product.Init(node.AsObject);
						list.Add (product);
					}
					toReturn.Add (category, list);
				}

				// The built dictionary is cached for three hours under the key chosen above and
				// then returned.
				DataCache.CacheListedDictionary (toReturn, cacheKey, 3, TIME_UNIT.Hours);

				return toReturn;
			});
		}

		public static IPromise<T> GetOneProduct<T>(string categoryId, string productId) where T : Product {
			JSONObject request = new JSONObject ();
			request.Add ("category_id", categoryId);
			request.Add ("product_id", productId);
			return Request.Post ("/shop/product/get/one", request, true).Then((APIResponse response) => {
				JSONObject product = response.Data["product"].AsObject;
				T p = Activator.CreateInstance<T>();
				p.Init(product);
				return p;
			});
		}

		public static IPromise<List<T>> GetCategory<T>(string categoryId) where T : Product {
			JSONObject request = new JSONObject ();
			request.Add ("category_id", categoryId);
			return Request.Post ("/shop/product/get/category", request, true).Then((APIResponse response) => {
				// Single-category routes read the array under "product", unlike the "products"
				// object used by GetAllProducts and GetMine.
				JSONArray products = response.Data["product"].AsArray;
				List<T> toReturn = new List<T>();
				foreach (JSONNode node in products.Children) {
					T p = Activator.CreateInstance<T>();
					p.Init(node.AsObject);
					toReturn.Add(p);
				}
				return toReturn;
			});
		}

		public static IPromise<List<T>> GetCategoryLevel<T>(string categoryId, int level) where T : Product {
			JSONObject request = new JSONObject ();
			request.Add ("category_id", categoryId);
			request.Add ("level", level);
			return Request.Post ("/shop/product/get/category/level", request, true).Then((APIResponse response) => {
				JSONArray products = response.Data["product"].AsArray;
				List<T> toReturn = new List<T>();
				foreach(JSONNode node in products.Children) {
					T p = Activator.CreateInstance<T>();
					p.Init(node.AsObject);
					toReturn.Add(p);
				}
				return toReturn;
			});
		}

		/// <summary>
		/// Parses the same category-to-array shape as GetAllProducts but without caching, so every
		/// call posts to the server.
		/// </summary>
		public static IPromise<Dictionary<string, List<T>>> GetMine<T>() where T : Product {
			return Request.Post ("/shop/product/get/mine", null, true).Then((APIResponse response) => {
				Dictionary<string, List<T>> toReturn = new Dictionary<string, List<T>> ();
				JSONObject products = response.Data["products"].AsObject;
				foreach (string category in products.Keys) {
					List<T> list = new List<T>();
					foreach(JSONNode node in products[category].AsArray.Children) {
						T product = Activator.CreateInstance<T>();
						product.Init(node.AsObject);
						list.Add (product);
					}
					toReturn.Add(category, list);
				}
				return toReturn;
			});
		}

		public static IPromise<List<T>> GetMineCategory<T>(string categoryId) where T : Product {
			JSONObject request = new JSONObject ();
			request.Add ("category_id", categoryId);
			return Request.Post ("/shop/product/get/mine/category", request, true).Then((APIResponse response) => {
				JSONArray products = response.Data["product"].AsArray;
				List<T> toReturn = new List<T>();
				foreach (JSONNode node in products.Children) {
					T p = Activator.CreateInstance<T>();
					p.Init(node.AsObject);
					toReturn.Add(p);
				}
				return toReturn;
			});
		}

		public static IPromise<List<T>> GetMineCategoryActivated<T>(string categoryId) where T : Product {
			JSONObject request = new JSONObject ();
			request.Add ("category_id", categoryId);
			return Request.Post ("/shop/product/get/mine/category/activated", request, true).Then((APIResponse response) => {
				JSONArray products = response.Data["product"].AsArray;
				List<T> toReturn = new List<T>();
				foreach (JSONNode node in products.Children) {
					T p = Activator.CreateInstance<T>();
					p.Init(node.AsObject);
					toReturn.Add(p);
				}
				return toReturn;
			});
		}

		/// <summary>
		/// Any transaction type other than PRODUCT_COINS is sent with the currency "premium";
		/// quantity defaults to 1.
		/// </summary>
		public static IPromise<APIResponse> BuyProduct(Product product, TRANSACTION_TYPE type, int quantity = 1) {
			JSONObject re = new JSONObject()
				.Adding ("category_id", product.CategoryId)
				.Adding ("product_id", product.ProductId)
				.Adding ("quantity", quantity)
				.Adding ("currency", type == TRANSACTION_TYPE.PRODUCT_COINS ? "coins" : "premium");
			return Request.Post ("/shop/product/buy", re, true);
		}

		/// <summary>
		/// Sends only the category and product ids and returns the server response unparsed, as
		/// UseProduct does too.
		/// </summary>
		public static IPromise<APIResponse> ActivateProduct(Product product) {
			JSONObject re = new JSONObject ()
				.Adding ("category_id", product.CategoryId)
				.Adding ("product_id", product.ProductId);
			return Request.Post ("/shop/product/activate", re, true);
		}

		public static IPromise<APIResponse> UseProduct(Product product) {
			JSONObject re = new JSONObject ()
				.Adding ("category_id", product.CategoryId)
				.Adding ("product_id", product.ProductId);
			return Request.Post ("/shop/product/use", re, true);
		}
	}
}
