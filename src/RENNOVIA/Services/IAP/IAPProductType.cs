/*
 * Two purchase product kinds; NonConsumable is 0 and the default.
 */
namespace RENNOVIA.Services.IAP
{
	public enum IAPProductType
	{
		NonConsumable,
		Subscription
	}
}
