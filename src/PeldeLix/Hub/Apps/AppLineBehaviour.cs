/*
 * Fills one app row: once the promoted app's icon promise resolves, it sets the sprite and wires
 * the button to open that app's link.
 */
using PeldeLix.Module.CrossPromotion;
using RSG;
using UnityEngine;
using UnityEngine.UI;

namespace PeldeLix.Hub.Apps
{
    public class AppLineBehaviour : MonoBehaviour
    {
        [SerializeField]
        private Image Icon;

        [SerializeField]
        private Button button;

        public void Init(CrossPromotionModel model)
        {
            model.GetIcon().Then(sprite =>
            {
                Icon.sprite = sprite;

                // The click handler is added only after the icon resolves, so while the icon is
                // pending or if it fails the button does nothing.
                button.onClick.AddListener(() =>
                {
                    Application.OpenURL(model.Links.GetURL());
                });
            });
        }
    }
}
