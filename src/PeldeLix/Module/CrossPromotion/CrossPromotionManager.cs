/*
 * Fetches one cross promotion per ad format from the server and keeps it in a static map for the
 * rest of the session. The public overload maps the enum to a format name. The private overload
 * answers from the map, or posts a request and stores the model only when it passes
 * CrossPromotionModel.InitWithCheck.
 */
using PeldeLix.API;
using PeldeLix.API.NET;
using PeldeLix.Libs.JSON;
using RSG;
using System;
using System.Collections.Generic;

namespace PeldeLix.Module.CrossPromotion
{
	public static class CrossPromotionManager
	{
		private static Dictionary<string, CrossPromotionModel> promotions;
		public static IPromise<CrossPromotionModel> GetPromotion(CROSSPROMOTION_TYPE type, string targetDevice = null)
		{
			string ads_type = null;
			bool isVideo = false;
			// An enum value with no case leaves ads_type null, which the private overload turns
			// into a rejected promise.
			switch (type)
			{
				case CROSSPROMOTION_TYPE.BANNER:
					ads_type = "banner";
					break;
				case CROSSPROMOTION_TYPE.POPUP:
					ads_type = "popup";
					break;
				case CROSSPROMOTION_TYPE.HUB_FEATURE:
					ads_type = "hub_feature";
					break;
			}

			return GetPromotion(ads_type, isVideo, targetDevice);
		}

		private static IPromise<CrossPromotionModel> GetPromotion(string adsType, bool isVideo, string targetDevice)
		{
			if (promotions == null)
				promotions = new Dictionary<string, CrossPromotionModel>();

			if (adsType == null)
				return Promise<CrossPromotionModel>.Rejected(new PeldeLixError(ERROR_STATUS.UNKNOWN_ERROR, "Ads Type is not registered in SDK."));

			// The map is keyed by format only, so a stored promotion is returned whatever
			// targetDevice is asked for.
			if (promotions.ContainsKey(adsType))
				return Promise<CrossPromotionModel>.Resolved(promotions[adsType]);


			JSONObject data = new JSONObject();
			data.AddStringified("supported_formats", new JSONArray() {
				adsType
			});

			// Without a target device, the request asks for android.
			if (targetDevice != null)
				data.Add("target_device", targetDevice);
			else
				data.Add("target_device", "android");


			return Request.Post("/cross_promotion/application/get", data).Then(response =>
			{
				CrossPromotionModel model = new CrossPromotionModel(isVideo, adsType);
				JSONObject promoData = response.Data["application"].AsObject;

				// A promotion that can't be shown is rejected and not kept, so a later call asks again.
				if (!model.InitWithCheck(promoData))
					throw new PeldeLixError(ERROR_STATUS.UNKNOWN_ERROR, "Promotion can't be displayed.");
				// Two overlapping first calls for the same type both reach here; the later answer is kept.
				promotions[adsType] = model;

				return model;
			});
		}
	}
}
