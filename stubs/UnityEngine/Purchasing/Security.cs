// Part of the Unity engine stand-in: replaces Unity IAP's receipt validation (UnityEngine.Purchasing.Security) for the billing stand-in's receipts.
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Purchasing.Security
{
    public interface IPurchaseReceipt
    {
        string productID { get; }
        string transactionID { get; }
        DateTime purchaseDate { get; }
    }

    public class IAPSecurityException : Exception
    {
        public IAPSecurityException(string message) : base(message)
        {
        }
    }

    // Accepts only receipts the billing stand-in issued: the payload signature must match; anything else throws.
    public class CrossPlatformValidator
    {
        sealed class Receipt : IPurchaseReceipt
        {
            public string productID { get; set; }
            public string transactionID { get; set; }
            public DateTime purchaseDate { get; set; }
        }

        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            if (string.IsNullOrEmpty(unityIAPReceipt))
            {
                throw new IAPSecurityException("Receipt is empty");
            }
            JObject purchase;
            try
            {
                var payload = JObject.Parse((string)JObject.Parse(unityIAPReceipt)["Payload"] ?? "");
                var json = (string)payload["json"] ?? "";
                if ((string)payload["signature"] != Billing.Sign(json))
                {
                    throw new IAPSecurityException("Invalid signature");
                }
                purchase = JObject.Parse(json);
            }
            catch (Exception e) when (e is JsonException || e is InvalidCastException || e is ArgumentException)
            {
                throw new IAPSecurityException("Invalid receipt data: " + e.Message);
            }
            // Unity IAP returns a store-specific receipt such as a GooglePlayReceipt, with more
            // fields than these. This stub gives one receipt holding only the product id, the
            // order id and the purchase time.
            return new IPurchaseReceipt[]
            {
                new Receipt
                {
                    productID = (string)purchase["productId"],
                    transactionID = (string)purchase["orderId"],
                    purchaseDate = DateTimeOffset.FromUnixTimeMilliseconds((long)purchase["purchaseTime"]).UtcDateTime
                }
            };
        }
    }
}
