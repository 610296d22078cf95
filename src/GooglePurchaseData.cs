// The Google Play purchase inside a Unity IAP receipt: Payload (JSON text) -> json (JSON text) -> purchase fields, as text.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class GooglePurchaseData
{
    public class PurchaseJson
    {
        public string autoRenewing;
        public string orderId;
        public string purchaseTime;
    }

    public PurchaseJson json;

    public GooglePurchaseData(string unityReceipt)
    {
        var payload = JObject.Parse((string)JObject.Parse(unityReceipt)["Payload"]);
        json = JsonConvert.DeserializeObject<PurchaseJson>((string)payload["json"]);
    }
}
