/*
 * Renders a wrapping two-column grid of items. Each cell is a tappable card with an image, a
 * download overlay when the item is not downloaded, a name and a summary. OnInitializedAsync reads
 * Widget's styles and a configuration flag that adds no-margin and no-padding classes to both the
 * grid and its cells. DownloadIssue checks connectivity first, then login, then permission. It
 * then routes by the configured content type to a stream-based carousel or a selection details
 * page.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Maui.Controls;
using TalsaFen.Client.ViewModels.Base;
using TalsaFen.Core.Models;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.Models.Enums;
using TalsaFen.Core.Services;
using TalsaFen.Core.Services.Interfaces;
using Constants = TalsaFen.Core.Services.Constants;

namespace TalsaFen.Client.Pages.Components;

public class TwoColumnWidget : BaseWidgetViewModel
{
    private WidgetStyleModel widgetStyle;
    private WidgetStyleModel[] componentStyles;

    [Inject] private IContentService _contentService { get; set; }
    [Inject] private IHelper _helper { get; set; }
    [Inject] private IConfiguration _configuration { get; set; }
    [Inject] private NavigationManager navigation { get; set; }
    [Inject] private IDeduplicationService _deplicationService { get; set; }
    [Inject] private IAppConfig _appConfig { get; set; }
    [Inject] private IContentRepository _contentRepository { get; set; }
    
    /// <summary>
    /// Holds either "no-margin no-padding" or an empty string, and is appended to the class list of
    /// the container and of every cell.
    /// </summary>
    string noMargin;

    [Parameter] public List<WidgetContentModel> Items { get; set; }
    [Parameter] public Widget Widget { get; set; }

    protected override async Task OnInitializedAsync()
    {
        widgetStyle = GetWidgetStyling(Widget);
        componentStyles = GetComponentStyling(Widget);
        // Read once per component instance, so later renders reuse this value.
        noMargin = _appConfig.GetConfigurationValue<bool>("OverrideTowColumnWidgetMargin") ? "no-margin no-padding" : "";
    }

    /// <summary>
    /// Here the connectivity check runs before the login check. An offline user who is not logged
    /// in sees the offline alert, when the helper disallows the item, instead of being sent to the
    /// login page.
    /// </summary>
    protected async void DownloadIssue(string aticleId, string widgetId)
    {
        try
        {
            if (Microsoft.Maui.Networking.Connectivity.NetworkAccess != Microsoft.Maui.Networking.NetworkAccess.Internet)
            {
                var allow = await _helper.CheckOfflineBehaviour(aticleId);
                if (!allow)
                {
                    await Application.Current.MainPage.DisplayAlert("Offline", "You appear to be offline, please connect to the internet to login", "Close");

                    return;
                }
            }
            // Read only after the connectivity check passes; configuration alone decides the
            // route.
            var contentType = _appConfig.GetContentType;
            if (_appConfig.LoginRequire)
            {
                var loggedIn = await _contentRepository.ValidateAuthentication();
                if (!loggedIn)
                {
                    navigation.NavigateTo($"/ClientLogin/{aticleId}/{widgetId}", false, false);
                    return;
                }
            }

            if (_appConfig.GetConfigurationValue<bool>("NeedPermissionValidation"))
            {
                var folder = await _contentRepository.GetFolderAsync(aticleId);
                // When no folder exists, the permission check is skipped and navigation continues.
                if (folder != null)
                    if (!await _contentService.ValidatePermission(folder.ParentId))
                    {
                        await Application.Current.MainPage.DisplayAlert(Constants.NoPermissionTitle, Constants.NoPermissionMessage, "Close");
                        return;
                    }
            }

            if (ContentTypes.StreamBased == contentType)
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
    /// Each cell reuses sequence numbers 3 to 32, so Blazor matches cells by position across
    /// renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", GenerateStyleSheet(widgetStyle));
        // When noMargin is empty, the class string ends in a trailing space, which the browser
        // ignores.
        builder.AddAttribute(2, "class", "row-container-nogap wrap home-widget rt-two-image-list-widget " + noMargin);

        // A null Items list makes this foreach throw during rendering.
        foreach (var item in Items)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "style", GenerateStyleSheet(componentStyles[0]));
            builder.AddAttribute(5, "class", "col-2 widget-row-container " + noMargin);
            builder.OpenElement(6, "a");
            // The foreach variable is fresh on each iteration, so every cell's handler keeps its
            // own ArticleId.
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DownloadIssue(item.ArticleId, Widget.Id)));
            builder.AddAttribute(8, "style", "height: 100%");
            builder.OpenElement(9, "div");
            // The leading semicolon ends any declaration left open by the generated style, so the
            // width declaration is parsed as a separate one.
            builder.AddAttribute(10, "style", GenerateStyleSheet(componentStyles[1]) + "; width: 100%");
            builder.AddAttribute(11, "class", "widget-image-dc");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "widget-image-dc p-relative");
            builder.OpenElement(14, "img");
            builder.AddAttribute(15, "class", "image-contain");
            builder.AddAttribute(16, "style", GenerateStyleSheet(componentStyles[1]));
            builder.AddAttribute(17, "src", GetImageSource(item.ImageSource, _appConfig.ReptileCMSDomain));

            builder.CloseElement();
            // The overlay icon is added only for items not yet downloaded, and sits in the
            // relatively positioned image box.
            if (!item.IsDownloaded)
            {
                builder.OpenElement(18, "img");
                builder.AddAttribute(19, "src", GetOverlayIcon());
                builder.AddAttribute(20, "class", "download-overlay section-download-image");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(21, "\r\n                ");
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "style", GenerateStyleSheet(componentStyles[2]));
            builder.AddAttribute(24, "class", "widget-text-container-dc");
            builder.OpenElement(25, "h4");
            builder.AddContent(26, item.ArticleName);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(27, "\r\n                ");
            builder.OpenElement(28, "div");
            builder.OpenElement(29, "h4");
            builder.AddAttribute(30, "class", "theme-font-color");
            builder.AddAttribute(31, "style", GenerateStyleSheet(componentStyles[3]));
            builder.AddContent(32, item.ArticleSummary);
            builder.CloseElement();
            builder.CloseElement();
            // Closes the anchor and then the cell, so both text blocks sit inside the anchor and
            // respond to taps.
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
