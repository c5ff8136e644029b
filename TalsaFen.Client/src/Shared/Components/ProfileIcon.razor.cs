/*
 * Renders a clickable profile link that shows the profile image, or a generic user icon when there
 * is no profile or image URL. A click goes to the profile page when a profile is set and to login
 * otherwise. In flyout use it also asks the flyout menu service to refresh.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using TalsaFen.Core.Models.Account;
using TalsaFen.Core.RefreshServices.Interfaces;

namespace TalsaFen.Client.Shared.Components;

public class ProfileIcon : ComponentBase
{
    [Parameter]
    public ProfileModel Profile { get; set; }

    [Parameter]
    public bool IsFlyout { get; set; }

    [Inject]
    private IRefreshFlyoutMenuService _refreshFlyoutMenuService { get; set; }

    [Inject]
    private NavigationManager _navigationManager { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "a");
        builder.AddAttribute(1, "class", "profile-item");
        // Passing this as the receiver makes the component re-render after Redirect handles the
        // click.
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Redirect));

        // An image needs both a profile and a non-empty ImageUrl; otherwise the icon markup is
        // used.
        var hasImage = Profile != null && !string.IsNullOrEmpty(Profile.ImageUrl);
        if (hasImage)
        {
            builder.OpenElement(3, "img");
            builder.AddAttribute(4, "src", Profile?.ImageUrl);
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(5, "<i class='bx bx-user'></i>");
        }

        builder.CloseElement();
    }

    private void Redirect()
    {
        if (Profile != null)
        {
            _navigationManager.NavigateTo("/account/profile2");
        }
        else
        {
            _navigationManager.NavigateTo("/account/login");
        }

        // Runs after NavigateTo and only when IsFlyout is set, so the header's instance, which
        // passes false, never triggers it.
        if (IsFlyout)
        {
            _refreshFlyoutMenuService.CallRequestRefresh();
        }
    }
}
