/*
 * Renders a horizontally scrolling strip of content items. Each item shows an image, a download
 * overlay icon when the item is not yet downloaded, and its name. OnInitializedAsync reads the
 * widget's own style and its per-component styles from Widget, and BuildRenderTree reads them back
 * from fields. It uses componentStyles entries 0 to 3 for the title, the item strip and images,
 * the image box, and the text. A tap runs DownloadIssue, which gates navigation behind login,
 * connectivity and permission checks. It then picks a stream-based carousel route or a selection
 * details route, and a merged publication that matches the widget's parent can override the
 * configured content type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Maui.Controls;
using TalsaFen.Client.ViewModels.Base;
using TalsaFen.Core.Models;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.Models.Enums;
using TalsaFen.Core.Services;
using TalsaFen.Core.Services.Interfaces;
using Constants = TalsaFen.Core.Services.Constants;

namespace TalsaFen.Client.Pages.Components;

public class SmallCarouselWidget : BaseWidgetViewModel
{
    /// <summary>
    /// Style for the outer container, set once in OnInitializedAsync from Widget.
    /// </summary>
    private WidgetStyleModel widgetStyle;
    /// <summary>
    /// Per-component styles that rendering indexes from 0 to 3, so an array with fewer than four
    /// entries throws IndexOutOfRangeException while building the tree.
    /// </summary>
    private WidgetStyleModel[] componentStyles;
    /// <summary>
    /// Rendered in list order; a null list makes the foreach in BuildRenderTree throw.
    /// </summary>
    [Parameter] public List<WidgetContentModel> Items { get; set; }
    [Parameter] public Widget Widget { get; set; }

    #region Inject services

    [Inject] private IHelper _helper { get; set; }
    [Inject] private NavigationManager navigation { get; set; }
    [Inject] private IDeduplicationService _deplicationService { get; set; }
    [Inject] private IAppConfig _appConfig { get; set; }
    [Inject] private IContentService _contentService { get; set; }
    [Inject] private IContentRepository _contentRepository { get; set; }

    #endregion

    /// <summary>
    /// Runs as an async void click handler, so a failure here is caught and shown in an alert. The checks
    /// run in order: login, connectivity, permission. Any failure stops before navigation. The
    /// login route carries the article and widget ids so the login page gets them.
    /// </summary>
    protected async void DownloadIssue(string aticleId, string widgetId)
    {
        try
        {
            // Read before any check so it serves as the fallback when no merged publication
            // matches.
            var contentType = _appConfig.GetContentType;
            if (_appConfig.LoginRequire)
            {
                var loggedIn = await _contentRepository.ValidateAuthentication();
                if (!loggedIn)
                {
                    // With forceLoad and replace both false, navigation stays inside the app and
                    // adds a history entry instead of replacing the current one.
                    navigation.NavigateTo($"/ClientLogin/{aticleId}/{widgetId}", false, false);
                    return;
                }
            }

            // Any access level short of full Internet, such as local-only or constrained, counts
            // as offline, and the helper then decides by article id whether the item may still
            // open.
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
                // When no folder is found, the permission check is skipped and navigation goes
                // ahead; otherwise permission is checked on the folder's parent, not on the folder
                // itself.
                if (folder != null)
                    if (!await _contentService.ValidatePermission(folder.ParentId))
                    {
                        await Application.Current.MainPage.DisplayAlert(Constants.NoPermissionTitle, Constants.NoPermissionMessage, "Close");
                        return;
                    }
            }

            // Fetched on every tap, and only after all checks have passed, for the configured
            // publication.
            var mergedPublications = await _contentRepository.GetMergedPublicationsAsync(_appConfig.PublicationId);
            // A merged publication whose id, as a string, equals Widget.ParentId replaces the
            // configured content type: ContentType 0 opens stream-based, any other issue-based. A
            // null list or no match keeps the configured content type.
            contentType = mergedPublications?.FirstOrDefault(x => x.PublicationId.ToString() == Widget.ParentId)?.ContentType switch { null => contentType, 0 => ContentTypes.StreamBased, _ => ContentTypes.IssueBased };

            // Stream-based routes carry both the widget and article ids, while every other content
            // type goes to the details page with only the article id.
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
    /// Sequence numbers are fixed per source position, so the loop body reuses 11 to 33 for every
    /// item and Blazor's diff matches items by their position.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "style", GenerateStyleSheet(widgetStyle));
        __builder.AddAttribute(2, "class", "col-container-nogap home-widget rt-large-image-carousel-widget");
        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "style", GenerateStyleSheet(componentStyles[0]));
        __builder.AddAttribute(5, "class", "widget-title-container");
        __builder.AddContent(6, componentStyles[0].Label);
        __builder.CloseElement();
        __builder.AddMarkupContent(7, "\r\n    ");
        __builder.OpenElement(8, "div");
        // Later declarations in a style attribute take precedence, so the appended flex layout,
        // horizontal scrolling and 10px gap override the same properties in the generated style.
        __builder.AddAttribute(9, "style", GenerateStyleSheet(componentStyles[1]) + " display: flex; overflow-x: scroll; gap: 10px;");

        __builder.AddAttribute(10, "class", "widget-items-container");

        foreach (var item in Items)
        {
            __builder.OpenElement(11, "div");
            __builder.AddAttribute(12, "class", "widget-item-container");
            __builder.OpenElement(13, "a");
            // The foreach variable is fresh on each iteration, so each handler keeps its own
            // item's ArticleId; Widget.Id is read at click time.
            __builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DownloadIssue(item.ArticleId, Widget.Id)));
            __builder.OpenElement(15, "div");
            __builder.AddAttribute(16, "style", GenerateStyleSheet(componentStyles[2]));
            __builder.AddAttribute(17, "class", "widget-image-sc");
            __builder.OpenElement(18, "div");
            __builder.AddAttribute(19, "class", "widget-image-sc p-relative");
            __builder.OpenElement(20, "img");
            __builder.AddAttribute(21, "class", "image-contain");
            __builder.AddAttribute(22, "style", GenerateStyleSheet(componentStyles[1]));
            __builder.AddAttribute(23, "src", GetImageSource(item.ImageSource, _appConfig.ReptileCMSDomain));
            __builder.CloseElement();
            // Downloaded items show only their image, while the others get the overlay icon
            // stacked inside the relatively positioned box.
            if (!item.IsDownloaded)
            {
                __builder.OpenElement(24, "img");
                __builder.AddAttribute(25, "src", GetOverlayIcon());
                __builder.AddAttribute(26, "class", "download-overlay section-download-image");
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(27, "\r\n                ");
            __builder.OpenElement(28, "div");
            __builder.AddAttribute(29, "style", GenerateStyleSheet(componentStyles[3]));
            __builder.AddAttribute(30, "class", "widget-text-container");
            __builder.OpenElement(31, "span");
            __builder.AddAttribute(32, "class", "clamp-text-3");
            __builder.AddContent(33, item.ArticleName);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();

        }
        __builder.CloseElement();
        __builder.CloseElement();
    }

    /// <summary>
    /// The body has no await, so it finishes synchronously and both style fields are set before the
    /// first BuildRenderTree call.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        widgetStyle = GetWidgetStyling(Widget);
        componentStyles = GetComponentStyling(Widget);
    }

    /// <summary>
    /// Goes straight to the stream-based carousel route and runs none of the checks that
    /// DownloadIssue performs.
    /// </summary>
    private void NavigateToArticle(string aticleId, string widgetId)
    {
        navigation.NavigateTo($"content-carousel/StreamBased/{widgetId}/{aticleId}", false, false);
    }
}
