/*
 * Shows a pop-up promotion: Panel and CrossButton are hidden before loading and shown together
 * with the image once the media sprite arrives. The element is then scaled to the screen. If the
 * sprite fails, the error is logged and the panel stays hidden.
 */
using PeldeLix.API.NET;
using PeldeLix.Tools.Extensions;
using UnityEngine;
using UnityEngine.UI;
using PeldeLix.Module.AnalyticsModule;

namespace PeldeLix.Module.CrossPromotion
{
	public class CrossPromotionPopUp : CrossPromotionBehaviour
	{
		[SerializeField]
		private GameObject Panel;

		[SerializeField]
		private GameObject CrossButton;

		public CrossPromotionPopUp()
		{
			
		}

        protected override void BeforeLoading()
		{
			Panel.SetActive(false);
			CrossButton.SetActive(false);
		}

		protected override void DisplayAds(CrossPromotionModel promotion)
		{
			promotion.Media.GetSprite().ThenInMainThread(sprite =>
			{
				Image.enabled = true;
				Button.enabled = true;

				Panel.SetActive(true);
				CrossButton.SetActive(true);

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
