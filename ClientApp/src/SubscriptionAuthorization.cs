using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Authorization;
using TalsaFen.Core.RefreshServices.Interfaces;
using TalsaFen.Core.Services.Interfaces;

namespace ClientApp;

/// <summary>
/// The subscription policy: met only while the store reports an active subscription purchase.
/// </summary>
public class SubscriptionRequirement : IAuthorizationRequirement
{
}

public class SubscriptionRequirementHandler(IInAppPurchaseService inAppPurchaseService) : AuthorizationHandler<SubscriptionRequirement>
{
    protected override async Task HandleRequirementAsync(AuthorizationHandlerContext context, SubscriptionRequirement requirement)
    {
        if (await inAppPurchaseService.WasItemPurchasedAndStillActive() != null)
        {
            context.Succeed(requirement);
        }
    }
}

/// <summary>
/// The app signs users in through its own content hub account, not through an identity scheme:
/// the router sees the device user as signed in while the stored account validates. Sign-in and log
/// out ask for a profile refresh, and the router reads the state again then.
/// </summary>
public class DeviceAuthenticationStateProvider : AuthenticationStateProvider
{
    private readonly IContentRepository contentRepository;

    public DeviceAuthenticationStateProvider(IContentRepository contentRepository, IRefreshProfileService refreshProfileService)
    {
        this.contentRepository = contentRepository;
        refreshProfileService.RefreshRequested += () => NotifyAuthenticationStateChanged(GetAuthenticationStateAsync());
    }

    public override async Task<AuthenticationState> GetAuthenticationStateAsync() =>
        new(new ClaimsPrincipal(await contentRepository.ValidateAuthentication() ? new ClaimsIdentity("Account") : new ClaimsIdentity()));
}
