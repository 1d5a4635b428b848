/*
 * Drives the hub's tabbed pages. After the SDK initialises, it loads translations, passes itself
 * to every page, and then shows the page at the static IndexPage. SwitchPage changes that index
 * and refreshes both page visibility and button highlights.
 */
using PeldeLix.API;
using PeldeLix.API.NET;
using PeldeLix.Module.Language;
using UnityEngine;
using RSG;
using System.Collections.Generic;
using PeldeLix.Libs.JSON;

namespace PeldeLix.Hub
{
    public class HubPageController : MonoBehaviour
    {
        [SerializeField]
        private Animator HubRootAnimator;

        [SerializeField]
        private List<AbstractPage> pages;

        [SerializeField]
        private List<HUBButton> buttons;

        [SerializeField]
        private GameObject Loader;

        /// <summary>
        /// Static, so the selected tab is shared by all instances and outlives any one controller.
        /// </summary>
        public static int IndexPage = 0;

        private void Start()
        {
            Loader.SetActive(true);

            SDK.Instance.Init()
                .Then(res =>
                {
                    LocalizedTranslate.Init(null, "Translation.json");

                    foreach (AbstractPage p in pages)
                    {
                        p.Init(this);
                    }
                    
                    // Only pages are refreshed here, so buttons keep their scene colours until the
                    // first SwitchPage.
                    UpdatePage();
                });
        }

        #region " Update"

        private void UpdateHUB()
        {
            UpdatePage();
            UpdateButtons();
        }
        
        public void SwitchPage(int i)
        {
            IndexPage = i;
            UpdateHUB();
        }

        private void UpdateButtons()
        {
            for (int i = 0; i < buttons.Count; i++)
            {
                // Buttons are matched to pages by list position, so both lists must be in the same
                // order.
                buttons[i].SetValue(i == IndexPage);
            }
        }

        private void UpdatePage()
        {
            for (int i = 0; i < pages.Count; i++)
            {
                if (i == IndexPage)
                {
                    pages[i].gameObject.SetActive(true);
                    continue;
                }

                // Only active pages are turned off, which avoids redundant SetActive calls.
                if (pages[i].gameObject.activeSelf)
                {
                    pages[i].gameObject.SetActive(false);
                }
            }
        }

        #endregion
    }
}
