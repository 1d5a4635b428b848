/*
 * Fans analytics events out to every registered provider (Unity Analytics, Facebook, Answers) and
 * reports purchases to Tenjin. A single instance is created on first use; its constructor builds
 * the providers and calls Init on each. SendEvent never sends directly. It starts a main-thread
 * coroutine that waits until every provider reports IsReady, checking every 0.05 seconds, and then
 * hands the same parameter dictionary to each provider.
 */
using System.Collections;
using System.Collections.Generic;
using PeldeLix.Tools.Extensions;
using PeldeLix.Tools.Unity;
using UnityEngine;

namespace PeldeLix.Module.AnalyticsModule
{
    public class AnalyticsCenter
    {
        public enum ADS_TYPE
        {
            Banner,
            Interstitial,
            Rewarded
        }


        static AnalyticsCenter Instance;
        List<IAnalyticsProvider> providers;
        /// <summary>
        /// Kept apart from providers, so Tenjin receives only transactions and is never polled by
        /// WaitForInstance.
        /// </summary>
        TenjinProvider tenjinProvider;

        AnalyticsCenter()
        {
            DefineProviders();
        }

        static void Init()
        {
            Instance = new AnalyticsCenter();
        }

        protected virtual void DefineProviders()
        {
            providers = new List<IAnalyticsProvider> {
                new UnityAnalytics()

            };
            
            // Facebook & Tenjin
            providers.Add(new FacebookAnalytics());
            // Tenjin runs as a MonoBehaviour and so needs a GameObject; DontDestroyOnLoad keeps it
            // alive across scene loads.
            GameObject tenjinGO = new GameObject("Tenjin");
            tenjinProvider = tenjinGO.AddComponent<TenjinProvider>();
            GameObject.DontDestroyOnLoad(tenjinGO);

            providers.Add(new AnswersProvider());

            foreach (IAnalyticsProvider provider in providers)
            {
                provider.Init();
            }
        }

        public static void SendShowPage(string page)
        {
            var eventsParams = new Dictionary<string, object>()
            {
                {"Page", page},
            };
                
            SendEvent("SHOW_PAGE", eventsParams);
        }

        /// <summary>
        /// Builds a PRINT_ADS event with Type, then Location when given, then the caller's extra
        /// parameters.
        /// </summary>
        public static void PrintAds(ADS_TYPE type, string location = null, Dictionary<string, object> parameters = null)
        {
            string eventKey = "PRINT_ADS";
            Dictionary<string, object> eventsParams = new Dictionary<string, object>();
            
            switch (type)
            {
                case ADS_TYPE.Banner:
                    eventsParams.Add("Type", "Banner");
                    break;
                case ADS_TYPE.Interstitial:
                    eventsParams.Add("Type", "Interstitial");
                    break;
                case ADS_TYPE.Rewarded:
                    eventsParams.Add("Type", "Rewarded");
                    break;
            }

            if (location != null)
            {
                eventsParams.Add("Location", location);
            }
            if (parameters != null)
            {
                eventsParams.Add(parameters);
            }
            
            SendEvent(eventKey, eventsParams);
        }

        /// <summary>
        /// Tenjin receives the full transaction with receipt and signature, while the other
        /// providers get only an IAP event carrying ID and CurrencyCode.
        /// </summary>
        public static void SendTransaction(string productId, string currencyCode, int quantity, double unitPrice, string transactionId = null, string receipt = null, string signature = null)
        {
            if (Instance == null) {
                Init();
            }
            Instance.tenjinProvider.TenjinInstance.Transaction(productId, currencyCode, quantity, unitPrice, transactionId, receipt, signature);
            
            var eventsParams = new Dictionary<string, object>()
            {
                {"ID", productId},
                {"CurrencyCode", currencyCode},
            };
            SendEvent("IAP", eventsParams);
        }

        public static void SendEvent(string key, Dictionary<string, object> parameters = null)
        {
            MainThreadExecutor.executeCoroutine(WaitForInstance(key, parameters));
        }

        /// <summary>
        /// The loop has no time limit: an event stays queued for as long as any provider reports
        /// not ready.
        /// </summary>
        static IEnumerator WaitForInstance(string key, Dictionary<string, object> parameters)
        {
            while (true) {
                if (Instance == null) {
                    Init();
                }
                
                bool isReady = true;
                foreach (IAnalyticsProvider provider in Instance.providers)
                {
                    if (!provider.IsReady)
                    {
                        isReady = false;
                    }
                }

                if (isReady) {
                    break;
                }
                   
                yield return new WaitForSeconds(0.05f);
            }
            
            if (parameters == null)
            {
                // Providers always receive a dictionary, never null.
                parameters = new Dictionary<string, object>();
            }

            foreach (IAnalyticsProvider provider in Instance.providers)
            {
                provider.SendEvent(key, parameters);
            }
        }
    }
}
