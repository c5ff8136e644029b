/*
 * Renders one featured item as a tappable block containing an image, a download overlay when the
 * item is not downloaded, and its name and summary when the third component style is visible.
 * Nothing renders when Item is null. Styles are read from Widget once in OnInitializedAsync, and
 * BuildRenderTree uses componentStyles entries 1 to 3. A tap goes through DownloadIssue, which
 * runs the login, connectivity and permission checks in that order and routes by the configured
 * content type alone, with no merged publication lookup.
 */
using System;
using System.Threading.Tasks;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Maui.Controls;
using TalsaFen.Client.ViewModels.Base;
using TalsaFen.Core.Models;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.Models.Enums;
using TalsaFen.Core.RefreshServices.Interfaces;
using TalsaFen.Core.Services;
using TalsaFen.Core.Services.Interfaces;
using Constants = TalsaFen.Core.Services.Constants;

namespace TalsaFen.Client.Pages.Components;

public class TopStoryWidget : BaseWidgetViewModel
{
    [Inject] private IHelper _helper { get; set; }
    [Inject] private IConfiguration _configuration { get; set; }
    [Inject] private ILocalStorageService _localStorage { get; set; }
    [Inject] private IContentService _contentService { get; set; }
    [Inject] private IRefreshInstallProgressService _refreshService { get; set; }
    [Inject] private NavigationManager navigation { get; set; }
    [Inject] private IDeduplicationService _deplicationService { get; set; }
    [Inject] private IAppConfig _appConfig { get; set; }
    [Inject] private IContentRepository _contentRepository { get; set; }

    public bool isDownloaded;
    private WidgetStyleModel widgetStyle;
    /// <summary>
    /// Indexed from 1 to 3 while rendering, so a shorter array throws IndexOutOfRangeException.
    /// </summary>
    private WidgetStyleModel[] componentStyles;

    [Parameter] public WidgetContentModel Item { get; set; }
    [Parameter] public Widget Widget { get; set; }

    protected override async Task OnInitializedAsync()
    {
        widgetStyle = GetWidgetStyling(Widget);
        componentStyles = GetComponentStyling(Widget);
    }

    /// <summary>
    /// Async void, so it can serve as a click handler; because no task reaches the caller, every
    /// failure, including a failed navigation, is caught below and shown as an error alert.
    /// </summary>
    protected async void DownloadIssue(string aticleId, string widgetId)
    {
        try
        {
            var contentType = _appConfig.GetContentType;
            if (_appConfig.LoginRequire)
            {
                var loggedIn = await _contentRepository.ValidateAuthentication();
                if (!loggedIn)
                {
                    // Returns right after sending the user to login, so neither the connectivity
                    // check nor the permission check runs on this path.
                    navigation.NavigateTo($"/ClientLogin/{aticleId}/{widgetId}", false, false);
                    return;
                }
            }

            // Anything other than full Internet access defers to the helper, which decides by
            // article id whether the item can still open offline.
            if (Microsoft.Maui.Networking.Connectivity.NetworkAccess != Microsoft.Maui.Networking.NetworkAccess.Internet)
            {
                var allow = await _helper.CheckOfflineBehaviour(aticleId);
                if (!allow)
                {
                    await Application.Current.MainPage.DisplayAlert("Offline", "You appear to be offline, please connect to the internet to login", "Close");

                    return;
                }
            }

            if (_appConfig.GetConfigurationValue<bool>("NeedPermissionValidation"))
            {
                var folder = await _contentRepository.GetFolderAsync(aticleId);
                // A missing folder skips the permission check entirely, and navigation proceeds.
                if (folder != null)
                    if (!await _contentService.ValidatePermission(folder.ParentId))
                    {
                        await Application.Current.MainPage.DisplayAlert(Constants.NoPermissionTitle, Constants.NoPermissionMessage, "Close");
                        return;
                    }
            }

            // The route depends only on the content type from app configuration.
            if (contentType == ContentTypes.StreamBased)
                navigation.NavigateTo($"content-carousel/StreamBased/{widgetId}/{aticleId}", false, false);
            else
                navigation.NavigateTo($"SelectionDetails/{aticleId}", false, false);
        }
        catch (Exception ex)
        {
            await Application.Current.MainPage.DisplayAlert("Error", ex.Message, "Close");
        }
    }

    /// <summary>
    /// Returns true only when the repository finds the folder and marks it downloaded; a null
    /// result or IsDownloaded false both give false. DownloadIssue calls the helper's method of the
    /// same name, not this one.
    /// </summary>
    protected async Task<bool> CheckOfflineBehaviour(string folderId)
    {
        var folder = await _contentRepository.CheckFolderAvailableAsync(folderId);

        if (folder is { IsDownloaded: true })
        {
            return true;
        }
        return false;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A null Item produces no markup at all, not even an empty container.
        if (Item != null)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", GenerateStyleSheet(widgetStyle));
            builder.AddAttribute(2, "class", "home-widget rt-top-story-widget theme-bg-color");
            builder.OpenElement(3, "a");
            // The lambda reads Item and Widget when clicked, so it uses whatever parameter values
            // are current at that moment.
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DownloadIssue(Item.ArticleId, Widget.Id)));
            builder.AddAttribute(5, "class", "clickable-area");
            
            builder.OpenElement(6, "div");
            // This style entry is shared by the image box and the text block below, and its
            // IsVisible flag also decides whether that text block appears.
            builder.AddAttribute(7, "style", GenerateStyleSheet(componentStyles[2]));
            builder.AddAttribute(8, "class", "widget-image-ti");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "widget-image-ti p-relative");
            builder.OpenElement(11, "img");
            builder.AddAttribute(12, "style", GenerateStyleSheet(componentStyles[1]));
            builder.AddAttribute(13, "src", GetImageSource(Item.ImageSource, _appConfig.ReptileCMSDomain));
            builder.AddAttribute(14, "class", "image-contain");
            builder.CloseElement();
            if (!Item.IsDownloaded)
            {
                builder.OpenElement(15, "img");
                builder.AddAttribute(16, "src", GetOverlayIcon());
                builder.AddAttribute(17, "class", "download-overlay section-download-image");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // When this flag is false, only the image link renders, and both the name and the
            // summary are left out.
            if (componentStyles[2].IsVisible)
            {
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "style", GenerateStyleSheet(componentStyles[2]));
                builder.OpenElement(20, "h4");
                builder.AddAttribute(21, "class", "theme-font-color");
                builder.AddContent(22, Item.ArticleName);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(23, "\r\n                ");
                builder.OpenElement(24, "div");
                builder.OpenElement(25, "h4");
                builder.AddAttribute(26, "class", "theme-font-color clamp-text-3");
                builder.AddAttribute(27, "style", GenerateStyleSheet(componentStyles[3]));
                builder.AddContent(28, Item.ArticleSummary);
                builder.CloseElement();
                builder.CloseElement();
            }
            // Closes the anchor and then the outer div, so the name and summary sit inside the
            // anchor and are clickable too.
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
