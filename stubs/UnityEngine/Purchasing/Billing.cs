// Part of the Unity engine stand-in: the billing stand-in behind Unity IAP (a store that answers unpaid; only tests mark products owned).
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace UnityEngine.Purchasing
{
    // Every store answer comes on a later frame (before Update). A purchase fails with PurchasingUnavailable unless the
    // product is owned; restoring re-delivers the owned products (none unless a test marked some) then reports true.
    // Receipts of owned products are Unity IAP receipts with a Google Play style payload, signed with a key made at start.
    internal static class Billing
    {
        sealed class Owned
        {
            internal string transactionId;
            internal long purchaseTime;
        }

        static readonly List<Action> pending = new List<Action>();
        static readonly Dictionary<string, Owned> owned = new Dictionary<string, Owned>();
        static readonly byte[] signingKey = RandomNumberGenerator.GetBytes(32);
        static int transactions;

        static Billing()
        {
            Frame.BeforeUpdate += RunPending;
            Frame.ResetState += Reset;
        }

        internal static string StoreName
        {
            get
            {
                switch (Application.platform)
                {
                    case RuntimePlatform.Android:
                        return "GooglePlay";
                    case RuntimePlatform.IPhonePlayer:
                    case RuntimePlatform.tvOS:
                        return "AppleAppStore";
                    default:
                        return "fake";
                }
            }
        }

        internal static void Later(Action action)
        {
            pending.Add(action);
        }

        static void RunPending()
        {
            var due = pending.ToArray();
            pending.Clear();
            foreach (var action in due)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        static void Reset()
        {
            pending.Clear();
            owned.Clear();
        }

        internal static void MarkOwned(string productId)
        {
            if (string.IsNullOrEmpty(productId))
            {
                throw new ArgumentException("productId");
            }
            if (!owned.ContainsKey(productId))
            {
                transactions++;
                owned[productId] = new Owned
                {
                    transactionId = "GPA.STANDIN-" + transactions.ToString("D4"),
                    purchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
                };
            }
        }

        static Owned Find(ProductDefinition d)
        {
            Owned o;
            return owned.TryGetValue(d.id, out o) || owned.TryGetValue(d.storeSpecificId, out o) ? o : null;
        }

        internal static bool IsOwned(ProductDefinition d)
        {
            return Find(d) != null;
        }

        internal static string TransactionId(ProductDefinition d)
        {
            var o = Find(d);
            return o == null ? null : o.transactionId;
        }

        internal static string Receipt(ProductDefinition d)
        {
            var o = Find(d);
            if (o == null)
            {
                return null;
            }
            var purchase = JsonConvert.SerializeObject(new
            {
                orderId = o.transactionId,
                packageName = Application.identifier,
                productId = d.storeSpecificId,
                purchaseTime = o.purchaseTime,
                purchaseState = 0,
                purchaseToken = "token." + o.transactionId,
                autoRenewing = d.type == ProductType.Subscription
            });
            var payload = JsonConvert.SerializeObject(new { json = purchase, signature = Sign(purchase) });
            return JsonConvert.SerializeObject(new { Store = StoreName, TransactionID = o.transactionId, Payload = payload });
        }

        /// <summary>
        /// Google Play signs purchase data with RSA, checkable with the app's public key; this is
        /// an HMAC-SHA256 under a key made fresh each run, so the signature can be checked only
        /// with this class's key and not with a Google Play key.
        /// </summary>
        internal static string Sign(string data)
        {
            using (var hmac = new HMACSHA256(signingKey))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(data)));
            }
        }

        // Plain values from the id: the stand-in store has no price list.
        internal static ProductMetadata Metadata(ProductDefinition d)
        {
            return new ProductMetadata("$0.99", d.id, "Product " + d.id + " (billing stand-in)", "USD", 0.99m);
        }

        internal sealed class Controller : IStoreController, IExtensionProvider, IAppleExtensions
        {
            readonly IStoreListener listener;
            bool purchasing;

            internal Controller(IStoreListener listener, ProductCollection products)
            {
                this.listener = listener;
                this.products = products;
            }

            public ProductCollection products { get; private set; }

            public void InitiatePurchase(Product product)
            {
                if (product == null)
                {
                    Debug.Log("Trying to purchase null Product");
                    return;
                }
                if (purchasing)
                {
                    Later(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending));
                    return;
                }
                if (Array.IndexOf(products.all, product) < 0 || !product.availableToPurchase)
                {
                    Later(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable));
                    return;
                }
                purchasing = true;
                Later(() =>
                {
                    purchasing = false;
                    if (IsOwned(product.definition))
                    {
                        // The PurchaseProcessingResult the listener returns is ignored; in Unity
                        // IAP a Pending result keeps the transaction open until
                        // ConfirmPendingPurchase, which this controller does not have.
                        listener.ProcessPurchase(new PurchaseEventArgs(product));
                    }
                    else
                    {
                        listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable);
                    }
                });
            }

            public T GetExtension<T>() where T : IStoreExtension
            {
                return this is T ext ? ext : default(T);
            }

            public void RestoreTransactions(Action<bool> callback)
            {
                Later(() =>
                {
                    foreach (var p in products.all)
                    {
                        if (IsOwned(p.definition))
                        {
                            listener.ProcessPurchase(new PurchaseEventArgs(p));
                        }
                    }
                    if (callback != null)
                    {
                        callback(true);
                    }
                });
            }
        }
    }
}
