/*
 * Builds the Apps page once the controller initialises it. A sequence first waits until the
 * featured cross-promotion image stops loading, then requests the other apps, creates one row per
 * app under the list, grows the list's height to fit the grid rows, and shows the container while
 * hiding the loader. Request errors are only logged, so the loader then stays visible.
 */
using System.Collections;
using System.Collections.Generic;
using PeldeLix.Tools.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace PeldeLix.Hub
{
    public class AppsPage : AbstractPage
    {
        [SerializeField]
        private Apps.AppLineBehaviour AppIconPrefab;

        [SerializeField]
        private RectTransform AppList;

        [SerializeField]
        private GameObject AppContainer;

        [SerializeField]
        private Module.CrossPromotion.CrossPromotionBehaviour FeatureImage;

        public override string Name => "Apps";

        protected override void AfterInit()
        {
            Module.Invoke
                .Sequence
                .Create()
                .AddMethod(WaitForFeature())
                .AddMethod(() =>
                {
                    Canvas.ForceUpdateCanvases();
                    
                    Apps.GlobalAppManager.GetOtherApps()
                    .ThenInMainThread(list =>
                    {
                        foreach (var app in list)
                        {
                            var line = Instantiate(AppIconPrefab, Vector3.zero, Quaternion.identity, AppList);
                            line.Init(app);

                            line.transform.localPosition = Vector3.zero;
                        }

                        var grid = AppList.GetComponent<GridLayoutGroup>();
                        var size = AppList.sizeDelta;
                        // Assumes three cells per row: for example, 7 apps give ceil(7/3) = 3
                        // rows.
                        int nbLine = Mathf.CeilToInt(list.Count / 3f);

                        // Adds rows of cell plus spacing, minus the trailing spacing, plus top
                        // padding; with cell 200, spacing 20, 3 rows and padding 10 this is 660 -
                        // 20 + 10 = 650.
                        size.y += (grid.cellSize.y + grid.spacing.y) * nbLine - grid.spacing.y + grid.padding.top;

                        AppList.sizeDelta = size;
                        AppContainer.SetActive(true);

                        Canvas.ForceUpdateCanvases();

                        Loader.SetActive(false);
                    })
                    .Catch(err =>
                    {
                        Debug.LogError(err);
                    });    
                })
                .Run(0f);
        }

        private IEnumerator WaitForFeature()
        {
            // A single wait object is reused, polling the loading flag every 0.1 seconds.
            WaitForSeconds wait = new WaitForSeconds(0.1f);

            while(FeatureImage.IsLoading)
            {
                yield return wait;
            }
        }
    }
}
