/*
 * Renders a flyout header with a profile icon and the user's name, or a fixed "Anonymous" heading
 * when no profile is loaded. After the first render it reads the profile from local storage and
 * re-renders. It then subscribes to the refresh service, so each later refresh request reads
 * storage again. Dispose removes that same handler.
 */
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using TalsaFen.Core.Models.Account;
using TalsaFen.Core.RefreshServices.Interfaces;

namespace TalsaFen.Client.Shared.Components;

/// <summary>
/// Shows the name from the profile stored under the "Profile" key, or "Anonymous" when no profile
/// has been loaded.
/// </summary>
public class FlyoutProfile : ComponentBase, IDisposable
{
    [Inject] private ILocalStorageService _localStorage { get; set; }
    [Inject] private IRefreshProfileService _refreshProfileService { get; set; }

    private ProfileModel? profile;
    /// <summary>
    /// Holds the exact delegate that was subscribed, so Dispose can remove it. It stays unset if
    /// the component is disposed before its first render.
    /// </summary>
    private Action _refreshHandler;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "flyout-profile");

        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "profile-icon");

        __builder.OpenComponent<ProfileIcon>(4);
        // ProfileIcon gets the same profile, null included, and is rebuilt whenever profile
        // changes.
        __builder.AddComponentParameter(5, "Profile", profile);
        __builder.AddComponentParameter(6, "IsFlyout", true);

        __builder.CloseComponent();

        __builder.CloseElement();

        // The first render always takes the Anonymous branch, since profile is loaded only after
        // it.
        if (profile != null)
        {
            __builder.OpenElement(7, "h3");
            __builder.AddContent(8, profile?.FirstName);
            __builder.AddContent(9, " ");
            __builder.AddContent(10, profile?.LastName);
            __builder.CloseElement();
        }
        else
        {
            __builder.AddMarkupContent(11, "<h3>Anonymous</h3>");
        }

        __builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await RefreshProfile();

            // Subscribed once, on the first render, so later refresh requests reload the name.
            _refreshHandler = async () =>
            {
                await RefreshProfile();
            };
            _refreshProfileService.RefreshRequested += _refreshHandler;
        }
    }
    
    private async Task RefreshProfile()
    {
        // When the key is absent, profile keeps its previous value.
        if (await _localStorage.ContainKeyAsync("Profile"))
        {
            profile = await _localStorage.GetItemAsync<ProfileModel>("Profile");
        }

        // InvokeAsync runs the re-render on the renderer's context, because this method is also
        // reached from the service event.
        await InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        _refreshProfileService.RefreshRequested -= _refreshHandler;
    }
}
