/*
 * Shows a banner promotion: once its media sprite has loaded, the image and button are switched
 * on, the click handler is attached and the element is scaled to the screen by the base class. A
 * failed download is logged and only clears the loading flag, so the banner stays hidden.
 */
using PeldeLix.API.NET;
using PeldeLix.Module.AnalyticsModule;
using PeldeLix.Tools.Extensions;
using RSG;
using UnityEngine;
using UnityEngine.UI;

namespace PeldeLix.Module.CrossPromotion
{
    public class CrossPromotionBanner : CrossPromotionBehaviour
    {
        public CrossPromotionBanner()
        {
            
        }

        protected override void DisplayAds(CrossPromotionModel promotion)
		{
            promotion.Media.GetSprite().ThenInMainThread(sprite =>
            {
                Image.enabled = true;
                Button.enabled = true;
                Image.sprite = sprite;
                Button.onClick.AddListener(OnClickAds);
                IsLoading = false;

                ResizeElement(GetComponent<RectTransform>());
            }).CatchInMainThread(err =>
            {
                Debug.LogError(err);
                IsLoading = false;
            });
        }
    }
}
