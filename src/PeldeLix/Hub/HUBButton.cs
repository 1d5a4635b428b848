/*
 * Recolours a tab button, its icon and its label for the selected or unselected state.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PeldeLix.Hub
{
    public class HUBButton : MonoBehaviour
    {
        [SerializeField]
        private Color ButtonSelect, ButtonUnSelect;

        [SerializeField]
        private Color IconSelect, IconUnSelect;

        [SerializeField]
        private Image icon, button;

        [SerializeField]
        private UnityEngine.UI.Text text;

        public void SetValue(bool val)
        {
            button.color = val ? ButtonSelect : ButtonUnSelect;

            // The button image is required, but the icon and text are skipped when unassigned; the
            // label reuses the icon colours.
            if (icon != null)
            {
                icon.color = val ? IconSelect : IconUnSelect;
            }

            if (text != null)
            {
                text.color = val ? IconSelect : IconUnSelect;
            }
        }
    }
}
