/*
 * Shows the user's profile icon in the header. It reads the profile from browser local storage
 * after the first render, and again whenever the refresh service raises RefreshRequested. The
 * event subscription is removed when the component is disposed.
 */
using System.Threading.Tasks;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using TalsaFen.Core.Models.Account;
using TalsaFen.Core.RefreshServices.Interfaces;

namespace TalsaFen.Client.Shared.Components;

public class HeaderProfile : ComponentBase, IDisposable
{
    [Inject]
    private ILocalStorageService _localStorage { get; set; }

    [Inject]
    private IRefreshProfileService _refreshProfileService { get; set; }

    private ProfileModel profile;
    private Action _refreshHandler;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "header-profile");

        builder.OpenComponent<ProfileIcon>(2);
        builder.AddComponentParameter(3, nameof(ProfileIcon.Profile), profile);
        builder.AddComponentParameter(4, nameof(ProfileIcon.IsFlyout), false);
        builder.CloseComponent();

        builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The profile is loaded and the handler subscribed only on the first render; later renders
        // do nothing here.
        if (firstRender)
        {
            await RefreshProfile();

            // The lambda is kept in a field so Dispose can unsubscribe the same delegate instance.
            _refreshHandler = async () =>
            {
                await RefreshProfile();
            };
            _refreshProfileService.RefreshRequested += _refreshHandler;
        }
    }

    private async Task RefreshProfile()
    {
        // If the key is absent, profile keeps its current value, which is null before any load.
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
        // If the first render never ran, the handler is still null, and removing null from an
        // event does nothing.
        _refreshProfileService.RefreshRequested -= _refreshHandler;
    }
}
