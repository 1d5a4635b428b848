// Stand-in for Unity IAP and the store behind it: products are listed as configured; payments are declined unless approved.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }

    public enum PurchaseProcessingResult { Complete, Pending }

    public enum PurchaseFailureReason { PurchasingUnavailable, ProductUnavailable, UserCancelled, PaymentDeclined, Unknown }

    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IExtensionProvider { }

    public static class AppleAppStore { public const string Name = "AppleAppStore"; }

    public static class GooglePlay { public const string Name = "GooglePlay"; }

    /// <summary>Per-store product ids: <c>new IDs { { id, storeName } }</c>.</summary>
    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, string> byStore = new Dictionary<string, string>();

        public void Add(string id, string store) { byStore[store] = id; }

        internal string For(string store) { return byStore.TryGetValue(store, out string id) ? id : null; }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return byStore.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ProductDefinition
    {
        public string id { get; internal set; }
        public string storeSpecificId { get; internal set; }
        public ProductType type { get; internal set; }
    }

    public class ProductMetadata
    {
        public string localizedTitle { get; internal set; }
        public string localizedDescription { get; internal set; }
        public decimal localizedPrice { get; internal set; }
        public string localizedPriceString { get; internal set; }
        public string isoCurrencyCode { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; }
        public bool availableToPurchase { get; internal set; }
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        private readonly List<Product> products;

        internal ProductCollection(List<Product> products) { this.products = products; }

        public Product[] all { get { return products.ToArray(); } }

        public Product WithID(string id) { return products.FirstOrDefault(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }

        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
    }

    public class StandardPurchasingModule
    {
        private static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance() { return instance; }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<Product> products = new List<Product>();

        public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(); }

        public ConfigurationBuilder AddProduct(string id, ProductType type) { return AddProduct(id, type, null); }

        /// <summary>The store in use is Google Play, so its id from <paramref name="storeIDs"/> is the store-specific one.</summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            // Every product gets this fixed price in USD and its id as title, whereas Unity IAP
            // fills the metadata from the store's catalog.
            const decimal price = 0.99m;
            products.Add(new Product
            {
                definition = new ProductDefinition { id = id, storeSpecificId = storeIDs?.For(GooglePlay.Name) ?? id, type = type },
                metadata = new ProductMetadata
                {
                    localizedTitle = id,
                    localizedDescription = "In-app product " + id + ".",
                    localizedPrice = price,
                    localizedPriceString = "$" + price.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    isoCurrencyCode = "USD"
                },
                availableToPurchase = true
            });
            return this;
        }
    }

    public static class UnityPurchasing
    {
        private static bool paymentsApproved;

        /// <summary>Lets a test's purchases be paid; otherwise every payment is declined.</summary>
        public static void ApprovePaymentsForTests(bool approved) { paymentsApproved = approved; }

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            // The listener is called before Initialize returns; Unity IAP reports initialization
            // asynchronously, once the store answers.
            if (builder.products.Count == 0)
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
            else
                listener.OnInitialized(new StoreController(listener, builder.products), new Extensions());
        }

        private class Extensions : IExtensionProvider { }

        private class StoreController : IStoreController
        {
            private readonly IStoreListener listener;

            public ProductCollection products { get; private set; }

            public StoreController(IStoreListener listener, List<Product> list)
            {
                this.listener = listener;
                products = new ProductCollection(list);
            }

            public void InitiatePurchase(Product product)
            {
                bool paid = paymentsApproved;
                Console.Error.WriteLine("[purchase] " + product.definition.storeSpecificId + " " + product.metadata.localizedPriceString
                    + (paid ? " paid" : " unpaid"));
                LaterFrame.Run(() =>
                {
                    if (!paid)
                    {
                        listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                        return;
                    }
                    product.transactionID = Guid.NewGuid().ToString("N");
                    // The receipt holds only the store name and transaction id, with none of the
                    // payload a store receipt from Unity IAP carries.
                    product.receipt = "{\"Store\":\"" + GooglePlay.Name + "\",\"TransactionID\":\"" + product.transactionID + "\"}";
                    // The returned PurchaseProcessingResult is ignored, so Pending leaves nothing
                    // to confirm later, unlike Unity IAP, which keeps a pending transaction until
                    // ConfirmPendingPurchase.
                    listener.ProcessPurchase(new PurchaseEventArgs(product));
                });
            }
        }
    }
}
