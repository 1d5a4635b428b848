/*
 * Base for promotion widgets: the first time the object is enabled, it hides the image and button
 * and lets the subclass hide its own parts. It then asks CrossPromotionManager for a promotion of
 * the configured type and hands it to the subclass's DisplayAds. The promotion is kept so that
 * OnClickAds can open its link and ResizeElement can read its media size. IsLoading is true from
 * the request until the subclass shows the promotion or gives up.
 */
using PeldeLix.API.NET;
using PeldeLix.Module.AnalyticsModule;
using PeldeLix.Tools.Extensions;
using RSG;
using UnityEngine;
using UnityEngine.UI;

namespace PeldeLix.Module.CrossPromotion
{
    [RequireComponent(typeof(Image))]
    [RequireComponent(typeof(Button))]
	public abstract class CrossPromotionBehaviour : MonoBehaviour
    {
        [SerializeField]
        protected CROSSPROMOTION_TYPE AdsType;

		[SerializeField]
		protected Image Image;
		[SerializeField]
		protected Button Button;

		[SerializeField]
		protected float widthScale = 0.8f,
						heightScale = 0.8f;

		public bool IsLoading { protected set; get; }

        private CrossPromotionModel _promotion;

        private bool alreadyEnabled = false;

		private void OnEnable()
		{
			// The load runs once per component, so disabling and re-enabling the object keeps the
			// earlier result.
			if (alreadyEnabled)
				return;

			alreadyEnabled = true;
			Image.enabled = false;
			Button.enabled = false;
            BeforeLoading();

			IsLoading = true;
            CrossPromotionManager.GetPromotion(AdsType).Then(promo =>
			{
				_promotion = promo;
				DisplayAds(promo);
                return promo;
			}).CatchInMainThread(err => 
			{
				Debug.LogError(err);
				FailedPromotion();
				IsLoading = false;
			});
		}

		protected virtual void BeforeLoading() { }

		abstract protected void DisplayAds(CrossPromotionModel promotion);
		virtual protected void FailedPromotion() { }

		virtual protected void OnClickAds()
		{
			string url = _promotion.Links.GetURL();

            if (url == null)
                return;

            AnalyticsCenter.SendEvent("CLICK_ON_POPUP_CROSSPROMO");
			
            Application.OpenURL(url);
			
		}

		/// <summary>
		/// Scales the media by the smaller of the two screen fractions so that it fits both ways.
		/// With a 1080x1920 screen, scales of 0.8 and 600x300 media, the factors are 1.44 and 5.12,
		/// so the size becomes 864x432.
		/// </summary>
		protected void ResizeElement(RectTransform transform)
		{
			float resizeX = (Screen.width * widthScale) / _promotion.Media.Width,
						resizeY = (Screen.height * heightScale) / _promotion.Media.Height;

			Vector2 size = new Vector2(_promotion.Media.Width, _promotion.Media.Height);
			transform.sizeDelta = size * ((resizeX < resizeY) ? resizeX : resizeY);
		}
	}
}
