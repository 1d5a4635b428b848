/*
 * Gates a native rate-the-app prompt. The first numberToCall calls to ShowRatePopUp are counted
 * and rejected, the next call shows the prompt, and every later call is rejected. The counter and
 * the shown flag persist in DataCache under one key, so Init must run first to load them.
 */
using PeldeLix.Libs.JSON;
using PeldeLix.Module.Cache;
using RSG;
using System;

namespace PeldeLix.Module.Rating
{
    public static class RatingPopUp
    {
        private static readonly string CACHE_KEY = "RATE_POPUP";

        private static int numberCalls;
        private static int numberToCall;
        private static bool alreadyDisplayed;

        public static void Init(int numberOfCalls)
        {
            numberToCall = numberOfCalls;

            DataCache.Initialize();
            InitWithCache();
        }

        public static IPromise<MESSAGE_STATE> ShowRatePopUp(string title, string message)
        {
            // Example with Init(3): calls one to three raise numberCalls to 3 and reject; the
            // fourth call finds 3 < 3 false and shows the prompt. After it is shown, the counter
            // stops changing.
            if (numberCalls < numberToCall || alreadyDisplayed)
            {
                if (!alreadyDisplayed)
                {
                    numberCalls++;
                    Save();
                }
                return Promise<MESSAGE_STATE>.Rejected(new Exception("Not Yet."));
            }

            // Saved before the prompt opens, so it is not offered again even if the session ends
            // during the prompt.
            alreadyDisplayed = true;
            Save();

            NativeRateUS nativeRateUs = new NativeRateUS(title, message);
            nativeRateUs.SetAppLink("https://play.google.com/store/apps/details?id=" + UnityEngine.Application.identifier);

            return nativeRateUs.InitRateUS();
        }

        private static void InitWithCache()
        {
            JSONObject values = DataCache.GetJSONObject(CACHE_KEY, false);
            // With no cached entry, the two reads below run against an empty object instead of
            // null.
            if (values == null)
            {
                values = new JSONObject();
            }

            alreadyDisplayed = values["displayed"];
            numberCalls = values["numberCalls"];
        }

        private static void Save()
        {
            JSONObject json = new JSONObject();
            json.Add("displayed", alreadyDisplayed);
            json.Add("numberCalls", numberCalls);
            // Rewrites the whole cached entry on every change.
            DataCache.CacheJSONObject(json, CACHE_KEY, -1, TIME_UNIT.Milliseconds, true);
        }
    }
}
