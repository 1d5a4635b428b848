/*
 * Reads a product's asset-bundle URL from its assets JSON, which needs a product_id and an
 * "<id>_android" object holding an assetbundle field. Init returns early on null JSON and throws
 * when that object is absent. The AssetBundle property calls the SDK media download with that URL
 * on each access.
 */
using System;
using PeldeLix.API;
using PeldeLix.Libs.JSON;
using UnityEngine;
using RSG;
using PeldeLix.API.NET;

namespace PeldeLix.Module.ShopOnline {
	public class ShopAsset : JSONBasedClass {
		public ShopAsset () {}

		public string url { get; private set;}
		public string id { get; private set; }

		/// <summary>
		/// This method has to be called after every assets have been added into the JSON
		/// </summary>
		/// <param name="json">Json.</param>
		public void Init(JSONObject json) {
			if (json == null)
				return;

			this.id = json ["product_id"].AsString;
			JSONObject androidEntry = json [id + "_android"].AsObject;
			if(androidEntry == null)
				throw new Exception ("Please check if you have a ios or android field in your asset JSON.");
			this.url = androidEntry ["assetbundle"].AsString;
		}

		public JSONObject ToJSON() {
			JSONObject re = new JSONObject ();
			re.Add (id + "_android", new JSONObject ().Adding ("assetbundle", url));
			re.Add ("product_id", id);
			return re;
		}

		public IPromise<AssetBundle> AssetBundle {
			get {
				return SDK.Instance.Media.DownloadAssetBundle(url);
			}
		}
	}

}
