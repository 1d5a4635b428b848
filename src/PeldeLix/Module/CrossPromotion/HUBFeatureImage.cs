/*
 * Shows a hub feature promotion inside the FeatureField object, which stays hidden from before the
 * request until the sprite is set.
 */
using PeldeLix.API.NET;
using PeldeLix.Tools.Extensions;
using RSG;
using UnityEngine;
using UnityEngine.UI;

namespace PeldeLix.Module.CrossPromotion
{
    public class HUBFeatureImage : CrossPromotionBehaviour
    {
        [SerializeField]
        GameObject FeatureField;

        public HUBFeatureImage()
        {
            
        }

        /// <summary>
        /// The base class also calls this when the promotion request itself fails, so both failure
        /// paths hide the field.
        /// </summary>
        protected override void FailedPromotion()
		{
			FeatureField.SetActive(false);
		}

		protected override void BeforeLoading()
		{
            base.BeforeLoading();
            FeatureField.SetActive(false);
		}

		/// <summary>
		/// Keeps the sprite's aspect instead of resizing the element; a failed download hides the
		/// feature field.
		/// </summary>
		protected override void DisplayAds(CrossPromotionModel promotion)
		{
			promotion.Media.GetSprite().ThenInMainThread(sprite =>
			{
                FeatureField.SetActive(true);
				Image.sprite = sprite;
                Image.preserveAspect = true;
				Image.enabled = true;
				Button.enabled = true;
                IsLoading = false;

				Button.onClick.AddListener(OnClickAds);
			}).CatchInMainThread(err =>
			{
				Debug.LogError(err);
				FailedPromotion();
				IsLoading = false;
			});
		}
	}
}
