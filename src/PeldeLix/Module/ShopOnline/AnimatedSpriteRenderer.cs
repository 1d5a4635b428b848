/*
 * Base for a Unity component whose assets come from an asset bundle that the subclass supplies
 * through InitAnimations. LoadAnimations stores that bundle and sets isReady; GetAsset and
 * GetAssetsName read the stored bundle, so they depend on LoadAnimations having completed.
 */
using PeldeLix.Tools.Extensions;
using RSG;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PeldeLix.Module.ShopOnline {
	public abstract class AnimatedSpriteRenderer : MonoBehaviour {
		public bool isReady {get; private set;}

		protected abstract IPromise<AssetBundle> InitAnimations();

		protected IPromise<bool> LoadAnimations() {
			return InitAnimations ().Then<bool> ((AssetBundle bundle) => {
				this.bundle = bundle;
				isReady = true;
				return true;
			});
		}

		private AssetBundle bundle;

		protected T GetAsset<T>(string key) where T : Object {
			T result;
			if (!bundle.TryGetObject<T> (key, out result))
				return null;
			return result;
		}

		protected List<string> GetAssetsName() {
			return bundle.GetAllAssetNames ().ToList ();
		}
	}
}
