// Stand-in for Unity IAP (UnityEngine.Purchasing): initialisation succeeds at once with the configured products priced in USD; every purchase is declined (unpaid) unless a test's own call to StoreStandIn.SetPaying(true) makes the store pay. No store is contacted.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable,
        ExistingPurchasePending,
        ProductUnavailable,
        SignatureInvalid,
        UserCancelled,
        PaymentDeclined,
        DuplicateTransaction,
        Unknown
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown
    }

    public interface IExtensionProvider
    {
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
        void InitiatePurchase(Product product);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public class ProductDefinition
    {
        public string id { get; set; }
        public ProductType type { get; set; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; set; }
        public decimal localizedPrice { get; set; }
        public string isoCurrencyCode { get; set; }
        public string localizedTitle { get; set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; set; }
        public ProductMetadata metadata { get; set; }
        public bool availableToPurchase { get; set; }
    }

    public class ProductCollection
    {
        private readonly Product[] products;

        public ProductCollection(Product[] products)
        {
            this.products = products ?? new Product[0];
        }

        public Product[] all { get { return (Product[])products.Clone(); } }

        // Null if the store knows no product with that id.
        public Product WithID(string id)
        {
            foreach (Product p in products)
                if (p.definition.id == id) return p;
            return null;
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; set; }
    }

    public class StandardPurchasingModule
    {
        private static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

        private StandardPurchasingModule()
        {
        }

        public static StandardPurchasingModule Instance()
        {
            return instance;
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();
        internal readonly Dictionary<string, decimal> prices = new Dictionary<string, decimal>();

        private ConfigurationBuilder()
        {
        }

        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            return AddProduct(id, type, 0m);
        }

        // Stand-in only: the price the store console holds for the product. As in Unity, the first definition of an id wins.
        public ConfigurationBuilder AddProduct(string id, ProductType type, decimal price)
        {
            if (prices.ContainsKey(id)) return this;
            definitions.Add(new ProductDefinition { id = id, type = type });
            prices[id] = price;
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (listener == null) throw new ArgumentNullException("listener");
            if (builder == null || builder.definitions.Count == 0)
            {
                Debug.Log("Store: no products to sell");
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            List<Product> products = new List<Product>();
            foreach (ProductDefinition d in builder.definitions)
            {
                decimal price = builder.prices[d.id];
                products.Add(new Product
                {
                    definition = new ProductDefinition { id = d.id, type = d.type },
                    metadata = new ProductMetadata
                    {
                        localizedPrice = price,
                        isoCurrencyCode = "USD",
                        localizedPriceString = "$" + price.ToString("0.00", CultureInfo.InvariantCulture),
                        localizedTitle = d.id
                    },
                    availableToPurchase = true
                });
            }
            Debug.Log("Store: initialised with " + products.Count + " products");
            // OnInitialized runs before Initialize returns, whereas Unity IAP reports
            // initialisation later and asynchronously, so code placed after the Initialize call
            // already sees a set-up store here.
            listener.OnInitialized(new StoreController(listener, new ProductCollection(products.ToArray())), new Extensions());
        }

        private class Extensions : IExtensionProvider
        {
        }

        private class StoreController : IStoreController
        {
            private readonly IStoreListener listener;
            private readonly ProductCollection collection;

            public StoreController(IStoreListener listener, ProductCollection collection)
            {
                this.listener = listener;
                this.collection = collection;
            }

            public ProductCollection products { get { return collection; } }

            public void InitiatePurchase(string productId)
            {
                Product product = collection.WithID(productId);
                if (product == null)
                {
                    Debug.Log("Store: unknown product " + productId);
                    listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable);
                    return;
                }
                InitiatePurchase(product);
            }

            /// <summary>
            /// The outcome reaches the listener before InitiatePurchase returns, whereas Unity IAP
            /// delivers ProcessPurchase or OnPurchaseFailed later, from the store.
            /// </summary>
            public void InitiatePurchase(Product product)
            {
                Product known = product == null || product.definition == null ? null : collection.WithID(product.definition.id);
                if (known == null || !known.availableToPurchase)
                {
                    Debug.Log("Store: product " + (product == null || product.definition == null ? "-" : product.definition.id) + " is unavailable");
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
                    return;
                }
                string id = known.definition.id;
                if (StoreStandIn.paying)
                {
                    Debug.Log("Store: purchase of " + id + " paid");
                    // The returned PurchaseProcessingResult is discarded, so a Pending result is
                    // never delivered again or held for confirmation, unlike Unity IAP, which
                    // sends pending purchases again on a later initialisation until they are
                    // confirmed.
                    listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = known });
                }
                else
                {
                    Debug.Log("Store: purchase of " + id + " declined");
                    listener.OnPurchaseFailed(known, PurchaseFailureReason.PaymentDeclined);
                }
            }
        }
    }

    // Stand-in only: the store declines every purchase; only a test's own call may make it pay.
    public static class StoreStandIn
    {
        private static bool payingNow;

        internal static bool paying { get { return payingNow; } }

        public static void SetPaying(bool paying)
        {
            payingNow = paying;
        }
    }
}
