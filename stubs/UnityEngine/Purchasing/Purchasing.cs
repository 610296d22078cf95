// Part of the Unity engine stand-in: replaces Unity IAP's public types (UnityEngine.Purchasing) over the billing stand-in of Billing.cs.
using System;
using System.Collections;
using System.Collections.Generic;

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

    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown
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

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    /// <summary>
    /// Unity's IStoreController also has InitiatePurchase overloads taking a product id or a
    /// payload, FetchAdditionalProducts and ConfirmPendingPurchase; this stub declares only these
    /// two members.
    /// </summary>
    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreExtension
    {
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IPurchasingModule
    {
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule s_Instance = new StandardPurchasingModule();

        StandardPurchasingModule()
        {
        }

        public static StandardPurchasingModule Instance()
        {
            return s_Instance;
        }
    }

    // Store name → store-specific product id.
    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        readonly Dictionary<string, string> m_Ids = new Dictionary<string, string>();

        public void Add(string id, params string[] stores)
        {
            foreach (var store in stores)
            {
                m_Ids[store] = id;
            }
        }

        internal string SpecificIdFor(string store, string fallback)
        {
            string id;
            return m_Ids.TryGetValue(store, out id) ? id : fallback;
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return m_Ids.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

        ConfigurationBuilder()
        {
        }

        /// <summary>
        /// Unity IAP takes its store from the modules given here; this stub ignores them apart from
        /// the null check on the first, and the store name comes from Billing.StoreName.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            if (first == null)
            {
                throw new ArgumentNullException("first");
            }
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            return AddProduct(id, type, null);
        }

        // A product id added twice keeps its first definition, as Unity's set of definitions does.
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentException("Product id must not be empty");
            }
            if (definitions.Find(d => d.id == id) == null)
            {
                var specific = storeIDs == null ? id : storeIDs.SpecificIdFor(Billing.StoreName, id);
                definitions.Add(new ProductDefinition(id, specific, type));
            }
            return this;
        }
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
        }

        public string id { get; private set; }

        public string storeSpecificId { get; private set; }

        public ProductType type { get; private set; }
    }

    public class ProductMetadata
    {
        public ProductMetadata(string priceString, string title, string description, string currencyCode, decimal localizedPrice)
        {
            localizedPriceString = priceString;
            localizedTitle = title;
            localizedDescription = description;
            isoCurrencyCode = currencyCode;
            this.localizedPrice = localizedPrice;
        }

        public string localizedPriceString { get; private set; }

        public string localizedTitle { get; private set; }

        public string localizedDescription { get; private set; }

        public string isoCurrencyCode { get; private set; }

        public decimal localizedPrice { get; private set; }
    }

    // Receipt state is the store's: a product has a receipt only while the billing stand-in holds it as owned.
    public class Product
    {
        internal Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
            // Every product is marked purchasable; in Unity IAP the store sets this when it
            // retrieves the product.
            availableToPurchase = true;
        }

        public ProductDefinition definition { get; private set; }

        public ProductMetadata metadata { get; private set; }

        public bool availableToPurchase { get; private set; }

        public bool hasReceipt
        {
            get { return Billing.IsOwned(definition); }
        }

        public string receipt
        {
            get { return Billing.Receipt(definition); }
        }

        public string transactionID
        {
            get { return Billing.TransactionId(definition); }
        }
    }

    /// <summary>
    /// Unity's ProductCollection also offers WithStoreSpecificID and set; this one has only all and
    /// WithID, which matches on the product id alone.
    /// </summary>
    public class ProductCollection
    {
        readonly Product[] m_Products;

        internal ProductCollection(Product[] products)
        {
            m_Products = products;
        }

        public Product[] all
        {
            get { return m_Products; }
        }

        public Product WithID(string id)
        {
            return Array.Find(m_Products, p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; private set; }
    }

    public static class UnityPurchasing
    {
        // On a later frame: OnInitialized with the builder's products, or OnInitializeFailed(NoProductsAvailable) when there are none.
        // Offline, it waits (no answer) until the network is reachable again, as Unity IAP does.
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (listener == null || builder == null)
            {
                throw new ArgumentNullException(listener == null ? "listener" : "builder");
            }
            var products = builder.definitions.ConvertAll(d => new Product(d, Billing.Metadata(d))).ToArray();
            Action attempt = null;
            attempt = () =>
            {
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    Billing.Later(attempt);
                    return;
                }
                if (products.Length == 0)
                {
                    listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                    return;
                }
                var controller = new Billing.Controller(listener, new ProductCollection(products));
                listener.OnInitialized(controller, controller);
            };
            Billing.Later(attempt);
        }

        // For tests only (the app's assembly cannot see it): the store holds the product as bought from now on, until Host.Reset.
        internal static void MarkOwned(string productId)
        {
            Billing.MarkOwned(productId);
        }
    }
}
