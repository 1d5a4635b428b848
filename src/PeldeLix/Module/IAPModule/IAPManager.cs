/*
 * Runs Unity IAP purchases behind promises. Init registers the given products on a
 * ConfigurationBuilder and starts UnityPurchasing with the manager as its store listener. The
 * returned promise settles when the store calls OnInitialized or OnInitializeFailed. BuyProductID
 * starts a purchase and returns a promise that ProcessPurchase or OnPurchaseFailed settles later,
 * and each completed purchase is also reported to AnalyticsCenter and posted through
 * NotificationCenter.
 */
using System;
using System.Collections.Generic;
using PeldeLix.Libs.JSON;
using PeldeLix.Module.AnalyticsModule;
using PeldeLix.Module.Notification;
using RSG;
using UnityEngine;
using UnityEngine.Purchasing;

namespace PeldeLix.Module.IAPModule
{
    public class IAPManager : IStoreListener
    {
        /// <summary>
        /// Notification names, posted with the Product as the value when a purchase succeeds or
        /// fails.
        /// </summary>
        public static string ProductPurchasedNotification = "ProductPurchasedNotification";
        public static string ProductPurchaseFailNotification = "ProductPurchaseFailNotification";

        private static IStoreController m_StoreController;         // The Unity Purchasing system.
        private static IExtensionProvider m_StoreExtensionProvider;

        private static IAPManager instance;
        /// <summary>
        /// Creates a bare manager on first access without starting the store; Init is what sets the
        /// store up.
        /// </summary>
        public static IAPManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new IAPManager();
                }
                return instance;
            }
        }

        Promise<PurchaseProcessingResult> completePrm;
        Promise<ConfigurationBuilder> initPrm;
        ConfigurationBuilder builder;

        /// <summary>
        /// Call Init before anything reads Instance: once an instance exists, Init resolves at once
        /// with its builder and starts nothing, even while initialization is still pending.
        /// </summary>
        public static IPromise<ConfigurationBuilder> 
            Init(List<IAPProduct> iapProducts)
        {
            if (instance != null)
            {
                return Promise<ConfigurationBuilder>.Resolved(instance.builder);
            }
            instance = new IAPManager();
            instance.initPrm = new Promise<ConfigurationBuilder>();
            instance.InitializePurchasing(iapProducts);
            
            return instance.initPrm;
        }
        
        void InitializePurchasing(List<IAPProduct> iapProducts)
        {
            // The store controller and extensions are static, so a manager created after a
            // successful initialization skips setting the store up again.
            if (IsInitialized())
            {
                return;
            }

            builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            
            foreach (var product in iapProducts)
            {
                product.AddToBuilder(builder);
            }
            
            // Initialization is asynchronous, and its result arrives through the IStoreListener
            // methods below.
            UnityPurchasing.Initialize(this, builder);
        }

        private bool IsInitialized()
        {
            return m_StoreController != null && m_StoreExtensionProvider != null;
        }

        public Promise<PurchaseProcessingResult> 
            BuyProductID(string productId)
        {
            // Each call replaces completePrm, so the store callbacks settle only the promise from
            // the latest purchase call.
            completePrm = new Promise<PurchaseProcessingResult>();
            if (IsInitialized())
            {
                Product product = m_StoreController.products.WithID(productId);
                // An unknown product, or one not available for purchase, rejects at once;
                // otherwise the promise waits for the store.
                if (product != null && product.availableToPurchase)
                {
                    Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                    m_StoreController.InitiatePurchase(product);
                }
                else if (completePrm != null)
                {
                    completePrm.Reject(new Exception("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase"));
                }
            }
            else if (completePrm != null)
            {
                completePrm.Reject(new Exception("BuyProductID FAIL. Not initialized."));
            }
            
            return completePrm;
        }

        public IPromise<bool> RestorePurchases()
        {
            return Promise<bool>.Rejected(new Exception("This plateform does not support the restore purchases."));
        }

        /// <summary>
        /// Returns the product's title, description, localized price as a double, price string and
        /// ISO currency code, or null when the store isn't ready or the ID is unknown.
        /// </summary>
        public JSONObject GetLocalizedInfos(string productId)
        {
            if (m_StoreController == null)
            {
                Debug.LogError("IAPManager is not initialized or failed to initialized.");
                return null;
            }
            
            foreach (var product in m_StoreController.products.all)
            {
                if (product.definition.id == productId)
                {
                    return new JSONObject()
                        .Accumulate("title", product.metadata.localizedTitle)
                        .Accumulate("description", product.metadata.localizedDescription)
                        .Accumulate("localizedPrice", (double)product.metadata.localizedPrice)
                        .Accumulate("localizedPriceString", product.metadata.localizedPriceString)
                        .Accumulate("isoCurrencyCode", product.metadata.isoCurrencyCode);
                }
            }

            return null;
        }

        #region IStoreListener

        void IStoreListener.OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            Debug.Log("OnInitialized: PASS");
            m_StoreController = controller;
            m_StoreExtensionProvider = extensions;
            // Resolves the Init promise with the builder that listed the products.
            initPrm.Resolve(builder);
        }
        
        void IStoreListener.OnInitializeFailed(InitializationFailureReason error) {
            if (initPrm != null)
            {
                initPrm.Reject(new Exception("OnInitializeFailed InitializationFailureReason:" + error));
            }
            Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
        }

        PurchaseProcessingResult IStoreListener.ProcessPurchase(PurchaseEventArgs e)
        {
            Debug.Log(e.purchasedProduct == null);
            Debug.Log(e.purchasedProduct.definition.id);
            Product product = e.purchasedProduct;
            
            // Each processed purchase is reported to Tenjin and analytics as one unit at the
            // localized price, with its transaction ID and receipt.
            AnalyticsCenter.SendTransaction(product.definition.id, product.metadata.isoCurrencyCode, 1, (double) product.metadata.localizedPrice, product.transactionID, product.receipt);

            NotificationCenter.Default.SetValueAndForceNotify(ProductPurchasedNotification, e.purchasedProduct);

            if (completePrm != null)
            {
                completePrm.Resolve(PurchaseProcessingResult.Complete);
            }
            
            // Returning Complete tells Unity IAP that the purchase is finished, so it is not
            // delivered again.
            return PurchaseProcessingResult.Complete;
        }

        void IStoreListener.OnPurchaseFailed(Product i, PurchaseFailureReason p)
        {
            // Listeners get the failed Product, and the pending promise rejects with the product's
            // store-specific ID and the failure reason.
            NotificationCenter.Default.SetValueAndForceNotify(ProductPurchaseFailNotification, i);

            if (completePrm != null)
            {
                completePrm.Reject(new Exception(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
                                                           i.definition.storeSpecificId, p)));
            }
            
        }
        #endregion
    }
}
