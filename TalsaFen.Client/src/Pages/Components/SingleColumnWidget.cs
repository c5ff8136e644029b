/*
 * Renders a list of articles as one column of rows, each with an image, a title and a summary,
 * styled from the widget's own style and per-part component styles computed once in
 * OnInitializedAsync. Tapping a row calls DownloadIssue, which runs its checks in order (network,
 * login, folder permission) before choosing where to navigate. A failing check shows an alert or
 * redirects and ends the flow there, and any exception along the way is shown in an error alert.
 */
using HtmlAgilityPack;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using TalsaFen.Client.ViewModels.Base;
using TalsaFen.Core.Models;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.Models.Enums;
using TalsaFen.Core.Services.Interfaces;
using System.Text.Json;
using static TalsaFen.Core.Services.Constants;

namespace TalsaFen.Client.Pages.Components
{
    public class SingleColumnWidget : BaseWidgetViewModel
    {
        /// <summary>
        /// Must be set before rendering, because BuildRenderTree loops over it without a null
        /// check.
        /// </summary>
        [Parameter]
        public List<WidgetContentModel> Items { get; set; }
        [Parameter]
        public Widget Widget { get; set; }
        [Inject] IContentService _contentService { get; set; }
        [Inject] IHelper _helper { get; set; }
        [Inject] NavigationManager navigation { get; set; }
        [Inject] IDeduplicationService _deplicationService { get; set; }
        [Inject] IAppConfig _appConfig { get; set; }
        [Inject] IContentRepository _contentRepository { get; set; }
        [Inject] Microsoft.Extensions.Configuration.IConfiguration _configuration { get; set; }
        WidgetStyleModel widgetStyle;
        /// <summary>
        /// Read by position in BuildRenderTree: 0 for the row container, 1 for the image box and
        /// image, 3 for the text block, so it must hold at least four entries.
        /// </summary>
        WidgetStyleModel[] componentStyles;

        protected override async Task OnInitializedAsync()
        {
            widgetStyle = GetWidgetStyling(Widget);
            componentStyles = GetComponentStyling(Widget);
        }
        protected async void DownloadIssue(string aticleId, string widgetId)
        {
            try
            {
                // Without internet access the flow continues only when the helper reports the
                // article can be used offline; otherwise an alert is shown and nothing navigates.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    if (!await _helper.CheckOfflineBehaviour(aticleId))
                    {
                        await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert("Offline", "You appear to be offline, please connect to the internet to login", "Close");
                        return;
                    }
                }

                var contentType = _appConfig.GetContentType;

                if (_appConfig.LoginRequire)
                {
                    // On failed authentication the user goes to the login route carrying the
                    // article and widget ids, and the flow stops.
                    if (!await _contentRepository.ValidateAuthentication())
                    {
                        navigation.NavigateTo("/ClientLogin/" + aticleId + "/" + widgetId);
                        return;
                    }
                }
                if (_appConfig.GetConfigurationValue<bool>("NeedPermissionValidation"))
                {
                    // Permission is checked against the parent of the article's folder; when no
                    // folder is found for the id the check is skipped and the flow goes on.
                    var selectedFolder = await _contentRepository.GetFolderAsync(aticleId);
                    if (selectedFolder != null)
                    {
                        var isValidated = await _contentService.ValidatePermission(selectedFolder.ParentId);
                        if (!isValidated)
                        {
                            await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(NoPermissionTitle, NoPermissionMessage, "Close");
                            return;
                        }
                    }
                }
                // Merged publications can replace the app-wide content type. The entry whose
                // PublicationId matches Widget.ParentId decides it: an Issue_Based_Content entry
                // yields Non_Issue_Based_Content, and any other value yields Issue_Based_Content.
                // With no match, or no merged publications, the type from GetContentType is kept.
                var mergedModel = await _contentRepository.GetMergedPublicationsAsync(_appConfig.PublicationId);
                if (mergedModel != null && mergedModel.Count() > 0)
                {
                    var currentModel = mergedModel.FirstOrDefault(x => x.PublicationId.ToString() == Widget.ParentId);
                    contentType = currentModel == null ? contentType : (ContentTypes?)currentModel?.ContentType == ContentTypes.Issue_Based_Content ? ContentTypes.Non_Issue_Based_Content : ContentTypes.Issue_Based_Content;
                }
                // Non-issue content opens the stream-based carousel route with the widget id then
                // the article id; issue content opens the selection details page for the article.
                if (ContentTypes.Non_Issue_Based_Content == contentType)
                {
                    navigation.NavigateTo("content-carousel/StreamBased/" + widgetId + "/" + aticleId);
                }
                else
                {
                    navigation.NavigateTo("SelectionDetails/" + aticleId);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the checks, repository calls or navigation is reported with
                // its message in an alert and not rethrown.
                await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert("Error", ex.Message, "Close");
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "home-widget rt-small-image-list-widget");
            builder.AddAttribute(2, "style", GenerateStyleSheet(widgetStyle));

            foreach (var item in Items)
            {
                // Sequence numbers 3 to 30 are reused on every pass of the loop, one row per item.
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "style", GenerateStyleSheet(componentStyles[0]));
                builder.AddAttribute(5, "class", "widget-item-container-sc");

                builder.OpenElement(6, "a");
                // The lambda captures the loop's item, so each row's click passes its own
                // ArticleId together with this widget's Id.
                builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DownloadIssue(item.ArticleId, Widget.Id)));
                builder.AddAttribute(8, "class", "row-container");

                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "style", GenerateStyleSheet(componentStyles[1]));
                builder.AddAttribute(11, "class", "widget-image-sc");
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "widget-image-sc p-relative");
                builder.OpenElement(14, "img");
                builder.AddAttribute(15, "class", "image-contain-inherit");
                builder.AddAttribute(16, "style", GenerateStyleSheet(componentStyles[1]));
                builder.AddAttribute(17, "src", GetImageSource(item.ImageSource, _appConfig.ReptileCMSDomain));
                builder.CloseElement();
                // Articles not yet downloaded get a second image from GetOverlayIcon, placed after
                // the thumbnail inside the same image box.
                if (!item.IsDownloaded)
                {
                    builder.OpenElement(18, "img");
                    builder.AddAttribute(19, "src", GetOverlayIcon());
                    builder.AddAttribute(20, "class", "download-overlay section-download-image");
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "style", GenerateStyleSheet(componentStyles[3]));
                builder.AddAttribute(24, "class", "widget-text-container-sc");
                builder.OpenElement(25, "h4");
                builder.AddContent(26, item.ArticleName);
                builder.CloseElement();
                builder.OpenElement(28, "p");
                builder.AddAttribute(29, "class", "single-column-summary");
                builder.AddContent(30, item.ArticleSummary);
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }
    }
}
