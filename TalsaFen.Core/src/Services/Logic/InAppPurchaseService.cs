using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Plugin.InAppBilling;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Core.Services.Logic;

public class InAppPurchaseService : IInAppPurchaseService
{
    private IAppConfig appConfig;
    public InAppPurchaseService(IAppConfig _appConfig)
    {
        appConfig = _appConfig;
    }
    public async Task<InAppBillingPurchase> WasItemPurchasedAndStillActive()
    {
        if (!appConfig.GetConfigurationValue<bool>("SupportInAppPurchases"))
        {
            return null;
        }

        var productId = Device.RuntimePlatform == "iOS" ? appConfig.GetConfigurationValue<string>("iOSInAppPurchaseProductId") :
            appConfig.GetConfigurationValue<string>("AndroidInAppPurchaseProductId");
#if ANDROID || IOS
        var billing = CrossInAppBilling.Current;
        try
        {
            var connected = await billing.ConnectAsync(true);
            if (!connected)
            {
                //we are offline or can't connect, don't try to purchase
                return null;
            }

            var products = await billing.GetPurchasesAsync(ItemType.Subscription);

            if (products != null && products.Any(p => p.ProductId == productId))
            {
                var item = products.FirstOrDefault(p => p.ProductId == productId);
                return item;
            }
            else
                return null;
        }
        catch (InAppBillingPurchaseException)
        {
        }
        catch (Exception)
        {
        }
        finally
        {
            await billing.DisconnectAsync();
        }
#endif
        return null;
    }
    public async Task<InAppBillingPurchase> MakePurchase()
    {
        if (!CrossInAppBilling.IsSupported)
        {
            return null;
        }

        try
        {
            var connected = await CrossInAppBilling.Current.ConnectAsync(true);
            if (!connected)
            {
                //we are offline or can't connect, don't try to purchase
                return null;
            }

            var productId = Device.RuntimePlatform == "iOS" ? appConfig.GetConfigurationValue<string>("iOSInAppPurchaseProductId") :
                appConfig.GetConfigurationValue<string>("AndroidInAppPurchaseProductId");

            //check purchases
            var productIds = new[] { productId };
            var payload = appConfig.GetConfigurationValue<string>("InAppPurchasePayload");

            await CrossInAppBilling.Current.GetProductInfoAsync(ItemType.Subscription, productIds);
            var purchase = await CrossInAppBilling.Current.PurchaseAsync(productId, ItemType.Subscription, null, null, null);

            //possibility that a null came through.
            if (purchase == null)
            {
                //did not purchase
                return null;
            }
            else
            {
                //consume the purchase
                await CrossInAppBilling.Current.FinalizePurchaseAsync(purchase.PurchaseToken);
                return purchase;
            }
        }
        catch (InAppBillingPurchaseException purchaseEx)
        {
            var message = string.Empty;
            switch (purchaseEx.PurchaseError)
            {
                case PurchaseError.AppStoreUnavailable:
                    message = "Currently the app store seems to be unavailable, please try again later.";
                    break;
                case PurchaseError.BillingUnavailable:
                    message = "Billing seems to be unavailable, please try again later.";
                    break;
                case PurchaseError.PaymentInvalid:
                    message = "Payment seems to be invalid, please try again.";
                    break;
                case PurchaseError.PaymentNotAllowed:
                    message = "Payment does not seem to be enabled/allowed, please try again.";
                    break;
            }
            if (string.IsNullOrWhiteSpace(message)) { }
            return null;
        }
        catch (Exception)
        {
            return null;
        }
        finally
        {
            //Disconnect, it is okay if we never connected, this will never throw an exception
            await CrossInAppBilling.Current.DisconnectAsync();
        }
    }
}
