/*
 * Fetches the hub's application list with one POST request and caches the result in static fields,
 * keeping the entry whose slug matches the SDK's own app apart from the rest. Each getter returns
 * its cached value when it is set; otherwise it runs the fetch and reads the field once the fetch
 * resolves.
 */
using PeldeLix.API;
using PeldeLix.API.NET;
using PeldeLix.Libs.JSON;
using PeldeLix.Module.CrossPromotion;
using RSG;
using System.Collections.Generic;

namespace PeldeLix.Hub.Apps
{
    public static class GlobalAppManager
    {
        private static List<CrossPromotionModel> apps;
        private static CrossPromotionModel thisApp;

        public static IPromise<CrossPromotionModel> GetThisApp(string prefix = "")
        {
            if (thisApp != null) return Promise<CrossPromotionModel>.Resolved(thisApp);

            return InitApps().Then<CrossPromotionModel>(res =>
            {
                return thisApp;
            });
        }

        public static IPromise<List<CrossPromotionModel>> GetOtherApps(string prefix = "")
        {
            if (apps != null) return Promise<List<CrossPromotionModel>>.Resolved(apps);

            return InitApps().Then(res =>
            {
                return apps;
            });
        }

        private static IPromise<bool> InitApps()
        {
            JSONObject data = new JSONObject();
            data.Add("prefix", "PeldeLix");

            return Request.Post("/application/get/hub", data, true)
                .Then(response =>
                {
                    // A new list replaces any earlier one each time the fetch runs.
                    apps = new List<CrossPromotionModel>();
                    JSONArray arr = response.Data["applications"].AsArray;

                    for (int i = 0; i < arr.Count; i++)
                    {
                        CrossPromotionModel app = new CrossPromotionModel();
                        // Entries rejected by InitWithCheck are skipped without notice.
                        if (!app.InitWithCheck(arr[i].AsObject)) continue;

                        // The matching entry becomes thisApp and is kept out of the other-apps
                        // list; if no slug matches, thisApp stays null and GetThisApp resolves
                        // with null.
                        if(app.Slug == SDK.Instance.Settings.AppSlug)
                        {
                            thisApp = app;
                            continue;
                        }

                        apps.Add(app);
                    }

                    return true;
                });
        }
    }
}
