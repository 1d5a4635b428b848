/*
 * Represents a shop product read from JSON: ids, level, promotion, prices, quantity, activation
 * flag, and nested category and asset objects. Init copies the fields and adds the product id into
 * the assets object, which GetAsset then passes to a ShopAsset so it can locate its platform
 * entry. ToJSON writes the same keys back. GetIcon and asset downloads go through the SDK media
 * service.
 */
using System;
using PeldeLix.API;
using PeldeLix.API.NET;
using PeldeLix.Libs.JSON;
using RSG;
using UnityEngine;

namespace PeldeLix.Module.ShopOnline {
	/// <summary>
	/// Base class for all products we have in the roguelike game.
	/// </summary>
	public class Product : JSONBasedClass {

		public Product() {}
		public string CategoryId {get;private set;}
		public string ProductId {get;private set;}
		public int Level {get;private set;}
		public int Promotion {get;private set;}
		public string IconURL {get;private set;}
		public string NameLocale {get;private set;}
		public string Name {get;private set;}
		public JSONObject Assets {get;private set;}
		public int PriceCoins {get;private set;}
		public int PriceApp {get;private set;}
		public JSONObject Category {get;private set;}
		public int Quantity {get;private set;}
		public bool Activated {get;private set;}

		public void Init(JSONObject json) {
			CategoryId = json["category_id"].AsString;
			ProductId = json["product_id"].AsString;
			Level = json["level"].AsInt;
			Promotion = json["promotion"].AsInt;
			IconURL = json["icon_url"].AsString;
			NameLocale = json["name_locale"].AsString;
			Name = json["name"].AsString;
			Assets = json["assets"].AsObject;
			PriceCoins = json["price_coins"].AsInt;
			PriceApp = json["price_app"].AsInt;
			Category = json["category"].AsObject;
			Quantity = json["quantity"].AsInt;
			Activated = json["activated"].AsBool;

			// ShopAsset.Init reads product_id from this object to build its "<id>_android" key, so
			// GetAsset relies on Init having run first.
			Assets.Add ("product_id", ProductId);
		}

		public JSONObject ToJSON() {
			JSONObject re = new JSONObject ();
			re.Add ("category_id", CategoryId);
			re.Add ("product_id", ProductId);
			re.Add ("level", Level);
			re.Add ("promotion", Promotion);
			re.Add ("icon_url", IconURL);
			re.Add ("name_locale", NameLocale);
			re.Add ("name", Name);
			re.Add ("assets", Assets);
			re.Add ("price_coins", PriceCoins);
			re.Add ("price_app", PriceApp);
			re.Add ("category",Category);
			re.Add ("quantity", Quantity);
			re.Add ("activated", Activated);
			return re;
		}

		public IPromise<Sprite> GetIcon() {
			// A missing icon URL gives an already-rejected promise instead of a download attempt.
			if (IconURL == null)
				return Promise<Sprite>.Rejected (new PeldeLixError (API.NET.ERROR_STATUS.NETWORK_ERROR, "No icon url was found."));
			return SDK.Instance.Media.DownloadSprite (IconURL);
		}

		public T GetAsset<T> () where T : ShopAsset {

			T a = Activator.CreateInstance<T> ();
			a.Init (Assets);
			return a;
		}

		public T GetCategory<T> () where T : JSONBasedClass {
			T t = Activator.CreateInstance<T> ();
			t.Init (Category);

			return t;
		}
			

		public string CategoryProductId {
			get {
				return CategoryId + ProductId;
			}
		}

		public string CategoryLevelProductId {
			get {
				// Joins the parts without separators: category "a", level 2 and product "b" give
				// "a2b".
				return "" + CategoryId + Level + ProductId;
			}
		}
	}

}
