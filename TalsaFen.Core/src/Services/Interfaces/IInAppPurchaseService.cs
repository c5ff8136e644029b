/*
 * In-app billing contract: check for an active purchase or start a new one.
 */
using Plugin.InAppBilling;

namespace TalsaFen.Core.Services.Interfaces;

public interface IInAppPurchaseService
{
    Task<InAppBillingPurchase> WasItemPurchasedAndStillActive();
    Task<InAppBillingPurchase> MakePurchase();
}
