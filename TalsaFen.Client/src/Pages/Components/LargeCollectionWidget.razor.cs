/*
 * Renders a list of content items as cards (image, optional download overlay, title and summary)
 * and gates each card's click behind connectivity, login and permission checks before navigating.
 * Styles come from the widget whose id matches the item's WidgetId when the Widgets list has
 * entries, and otherwise from the single Widget parameter. OnInitializedAsync fills widgetStyle,
 * which BuildRenderTree then uses for the outer container. A click runs DownloadIssue, which stops
 * at the first failed check and otherwise picks a route from the configured content type.
 */
namespace TalsaFen.Client.Pages.Components
{
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.JSInterop;
    using TalsaFen.Core.Models.Database;
    using TalsaFen.Core.Models;
    using TalsaFen.Core.Services;
    using TalsaFen.Core.Services.Interfaces;
    using TalsaFen.Core.Models.Enums;
    using TalsaFen.Client.ViewModels.Base;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System;
    using Microsoft.Maui.Networking;
    using Microsoft.Maui.Controls;
    
    public class LargeCollectionWidget : BaseWidgetViewModel
    {
        [Inject] private IContentService _contentService { get; set; }

        [Inject] private IHelper _helper { get; set; }

        [Inject] private Microsoft.Extensions.Configuration.IConfiguration _configuration { get; set; }

        [Inject] private NavigationManager navigation { get; set; }

        [Inject] private IDeduplicationService _deplicationService { get; set; }

        [Inject] private IAppConfig _appConfig { get; set; }

        [Inject] private IContentRepository _contentRepository { get; set; }

        [Parameter] public List<WidgetContentModel> Items { get; set; }

        [Parameter] public TalsaFen.Core.Models.Database.Widget Widget { get; set; }

        [Parameter] public List<TalsaFen.Core.Models.Database.Widget> Widgets { get; set; }

        private WidgetStyleModel widgetStyle;

        private WidgetStyleModel[] componentStyles;

        /// <summary>
        /// The checks run in a fixed order. Each failure either shows an alert or redirects, then
        /// returns, so no later check or navigation runs. An exception from any step is caught and
        /// its message is shown in an "Error" alert.
        /// </summary>
        protected async void DownloadIssue(string aticleId, string widgetId)
        {
            try
            {
                // Without internet access, the helper decides whether the article can still be
                // opened. A false result shows the offline alert and stops here.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    var offlineDownloadResult = await _helper.CheckOfflineBehaviour(aticleId);
                    if (!offlineDownloadResult)
                    {
                        await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert("Offline", "You appear to be offline, please connect to the internet to login", "Close");
                        return;
                    }
                }

                // Read before the checks but used only at the end to choose the route.
                var contentType = _appConfig.GetContentType;

                // An unauthenticated user is sent to the client login page with the article and
                // widget ids in the path. As in every NavigateTo here, the two false arguments
                // mean no forced reload and no history replacement.
                if (_appConfig.LoginRequire)
                {
                    var isAuthenticated = await _contentRepository.ValidateAuthentication();

                    if (!isAuthenticated)
                    {
                        navigation.NavigateTo($"/ClientLogin/{aticleId}/{widgetId}", false, false);
                        return;
                    }
                }
            
                // Permission is checked against the folder's ParentId. If the folder lookup
                // returns null, this check is skipped and navigation goes ahead.
                if (_appConfig.GetConfigurationValue<bool>("NeedPermissionValidation"))
                {
                    var folder = await _contentRepository.GetFolderAsync(aticleId);

                    if (folder != null)
                    {
                        var isValid = await _contentService.ValidatePermission(folder.ParentId);

                        if (!isValid)
                        {
                            await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(Constants.NoPermissionTitle, Constants.NoPermissionMessage, "Close");
                            return;
                        }
                    }
                }

                // StreamBased content opens the carousel route with the widget id before the
                // article id. Any other content type opens SelectionDetails with the article id
                // only.
                if (contentType == ContentTypes.StreamBased)
                {
                    navigation.NavigateTo($"content-carousel/StreamBased/{widgetId}/{aticleId}", false, false);
                    return;
                }
                else
                {
                    navigation.NavigateTo($"SelectionDetails/{aticleId}", false, false);
                }
            }
            catch (Exception ex)
            {
                await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert("Error", ex.Message, "Close");
            }
        }

        /// <summary>
        /// With a non-empty Widgets list, the item's WidgetId selects the widget. If none matches,
        /// FirstOrDefault passes null on to GetComponentStyling unchanged. BuildRenderTree reads
        /// indexes 0 to 3 of the result, so the array needs at least four entries.
        /// </summary>
        protected WidgetStyleModel[] GetCurrentComponentStyle(WidgetContentModel widgetContent)
        {
            if(Widgets !=null && Widgets.Count > 0)
            {
                return GetComponentStyling(Widgets.FirstOrDefault(x => x.Id == widgetContent.WidgetId));
            }

            return GetComponentStyling(Widget);
        }

        /// <summary>
        /// Same selection rule as GetCurrentComponentStyle, but it returns the single widget-level
        /// style.
        /// </summary>
        protected WidgetStyleModel GetCurrentWidgetStyle(WidgetContentModel widgetContent)
        {
            if(Widgets != null && Widgets.Count > 0)
            {
                return GetWidgetStyling(Widgets.FirstOrDefault(x => x.Id == widgetContent.WidgetId));
            }
            

            return GetWidgetStyling(Widget);
        }

        /// <summary>
        /// Sequence numbers are fixed literals per call site and repeat on every loop iteration,
        /// which Blazor's diffing relies on. The outer div holds a container div, which holds one
        /// card per item.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", GenerateStyleSheet(widgetStyle));
            builder.AddAttribute(2, "class", "col-container-nogap rt-large-image-list-widget");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "col-container widget-item-container-lc");

            foreach (var item in Items)
            {
                // A per-iteration local that the click lambda below captures.
                var currentItem = item;

                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "widget-item-container-lc border-solid");
                // Index 0 styles the card, 1 the image wrapper and image, 2 the title block and 3
                // the summary block. The styles are looked up again on each call.
                builder.AddAttribute(7, "style", GenerateStyleSheet(GetCurrentComponentStyle(currentItem)[0]));

                builder.OpenElement(8, "a");
                // An item that names its widget opens in that widget's context; otherwise the
                // Widget parameter's id is passed.
                builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DownloadIssue(currentItem.ArticleId, currentItem.WidgetId ?? Widget.Id)));

                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "style", GenerateStyleSheet(GetCurrentComponentStyle(currentItem)[1]));
                builder.AddAttribute(12, "class", "widget-image-lc");

                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "widget-image-lc p-relative");

                builder.OpenElement(15, "img");
                builder.AddAttribute(16, "class", "image-contain");
                builder.AddAttribute(17, "style", GenerateStyleSheet(GetCurrentComponentStyle(currentItem)[1]));
                // The image URL is built from the item's ImageSource and the configured domain.
                builder.AddAttribute(18, "src", GetImageSource(currentItem.ImageSource, _appConfig.ReptileCMSDomain));
                builder.CloseElement();

                // The overlay icon appears only on items not yet downloaded.
                if (!currentItem.IsDownloaded)
                {
                    builder.OpenElement(19, "img");
                    builder.AddAttribute(20, "src", GetOverlayIcon());
                    builder.AddAttribute(21, "class", "download-overlay section-download-image");
                    builder.CloseElement();
                }

                // These closes end the inner image div, the image wrapper and the anchor in that
                // order, so only the image is clickable. The text that follows sits outside the
                // link.
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                // Whitespace between the image and text blocks, kept as markup.
                builder.AddMarkupContent(22, "\r\n                ");

                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "widget-text-container-lc");

                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "style", GenerateStyleSheet(GetCurrentComponentStyle(currentItem)[2]));
                builder.OpenElement(27, "h4");
                builder.AddAttribute(28, "class", "theme-font-color");
                // AddContent renders the name as encoded text, not as markup.
                builder.AddContent(29, currentItem.ArticleName);
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(30, "\r\n                    ");

                builder.OpenElement(31, "div");
                builder.AddAttribute(32, "style", GenerateStyleSheet(GetCurrentComponentStyle(currentItem)[3]));
                builder.OpenElement(33, "span");
                builder.AddAttribute(34, "class", "theme-font-color");
                builder.AddContent(35, currentItem.ArticleSummary);
                builder.CloseElement();
                builder.CloseElement();

                // Closes the text container and then the card div.
                builder.CloseElement();
                builder.CloseElement();
            }

            // Closes the item container and then the outer styled div.
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Both styles come from the Widget parameter once, at initialization. A later change to
        /// Widget does not recompute them.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            widgetStyle = this.GetWidgetStyling(Widget);
            componentStyles = this.GetComponentStyling(Widget);
        }

        /// <summary>
        /// Goes straight to the same carousel route as the StreamBased branch of DownloadIssue,
        /// without any of its connectivity, login or permission checks.
        /// </summary>
        private void NavigateToArticle(string aticleId, string widgetId)
        {
            this.navigation.NavigateTo($"content-carousel/StreamBased/{widgetId}/{aticleId}", false, false);
        }
    }
}
