// Stands in for the Plugin.InAppBilling package (not served). There is no store here: every answer is
// "not purchased" unless a test itself records a purchase with RecordPurchase.
namespace Plugin.InAppBilling;

public enum ItemType { InAppPurchase, InAppPurchaseConsumable, Subscription }

public enum PurchaseError { Generic, AppStoreUnavailable, BillingUnavailable, PaymentInvalid, PaymentNotAllowed, NotConnected }

public class InAppBillingPurchase
{
    public string ProductId { get; set; }
    public string PurchaseToken { get; set; }
}

public class InAppBillingProduct
{
    public string ProductId { get; set; }
}

public class InAppBillingPurchaseException(PurchaseError error) : Exception(error.ToString())
{
    public PurchaseError PurchaseError { get; } = error;
}

public interface IInAppBilling
{
    Task<bool> ConnectAsync(bool enablePendingPurchases = true);
    Task DisconnectAsync();
    Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
    Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);
    Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null, string obfuscatedProfileId = null, string subOfferToken = null);
    Task<IEnumerable<(string Id, bool Success)>> FinalizePurchaseAsync(params string[] transactionIdentifier);
}

public class InAppBillingImplementation : IInAppBilling
{
    private readonly List<InAppBillingPurchase> _purchases = [];
    private bool _connected;

    /// <summary>Only a test calls this: it makes the store answer that the product was bought.</summary>
    public void RecordPurchase(InAppBillingPurchase purchase)
    {
        lock (_purchases) _purchases.Add(purchase);
    }

    public Task<bool> ConnectAsync(bool enablePendingPurchases = true)
    {
        _connected = true;
        return Task.FromResult(true);
    }

    public Task DisconnectAsync()
    {
        _connected = false;
        return Task.CompletedTask;
    }

    public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
    {
        EnsureConnected();
        // itemType is ignored, so every recorded purchase comes back, unlike the plugin, which
        // asks the store for that type only.
        lock (_purchases) return Task.FromResult<IEnumerable<InAppBillingPurchase>>(_purchases.ToList());
    }

    public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
    {
        EnsureConnected();
        // Every id asked for comes back as a product, unlike the plugin, which returns only
        // products the store knows.
        return Task.FromResult<IEnumerable<InAppBillingProduct>>(productIds.Select(id => new InAppBillingProduct { ProductId = id }).ToList());
    }

    public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null, string obfuscatedProfileId = null, string subOfferToken = null)
    {
        EnsureConnected();
        // No store flow runs: the first recorded purchase with this id, or null, is returned.
        lock (_purchases) return Task.FromResult(_purchases.FirstOrDefault(p => p.ProductId == productId));
    }

    public Task<IEnumerable<(string Id, bool Success)>> FinalizePurchaseAsync(params string[] transactionIdentifier)
    {
        lock (_purchases)
            return Task.FromResult<IEnumerable<(string, bool)>>(transactionIdentifier.Select(t => (t, _purchases.Any(p => p.PurchaseToken == t))).ToList());
    }

    private void EnsureConnected()
    {
        if (!_connected) throw new InAppBillingPurchaseException(PurchaseError.NotConnected);
    }
}

public static class CrossInAppBilling
{
    private static readonly Lazy<IInAppBilling> _current = new(() => new InAppBillingImplementation());

    public static bool IsSupported => true;

    public static IInAppBilling Current => _current.Value;
}
