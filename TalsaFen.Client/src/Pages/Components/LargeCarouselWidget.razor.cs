/*
 * Renders one widget as a horizontally scrolling carousel of article cards, with a header holding
 * a title and a button. OnInitializedAsync turns the bound Widget into a container style, an array
 * of per-part styles and general properties, and BuildRenderTree reads those three fields.
 * Clicking a card calls DownloadIssue with the card's article id and the widget id. DownloadIssue
 * runs its checks in order and then picks a route from the configured content type.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Networking;
using Newtonsoft.Json;
using TalsaFen.Client.Models;
using TalsaFen.Client.ViewModels;
using TalsaFen.Client.ViewModels.Base;
using TalsaFen.Core.Models;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.Models.Enums;
using TalsaFen.Core.Services;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Client.Pages.Components
{
   
    /// <summary>
    /// A Blazor component whose markup is built by hand in BuildRenderTree; styling and image
    /// helpers come from the inherited base type.
    /// </summary>
    public class LargeCarouselWidget : BaseWidgetViewModel
    {
        /// <summary>
        /// Injected services are assigned by the framework before OnInitializedAsync runs, so every
        /// method below can use them.
        /// </summary>
        [Inject]
      private IContentService _contentService { get; set; }
        [Inject]
        private IHelper _helper { get; set; }
        [Inject]
        private IConfiguration _configuration { get; set; }
        [Inject]
        private NavigationManager navigation { get; set; }
        [Inject]
      private IDeduplicationService _deplicationService { get; set; }
        [Inject]
      private IAppConfig _appConfig { get; set; }
        [Inject]
      private IContentRepository _contentRepository { get; set; }
        
        /// <summary>
        /// BuildRenderTree loops over this list with foreach, so a null list throws during render
        /// and an empty one renders only the header and an empty strip.
        /// </summary>
        [Parameter]
        public List<WidgetContentModel> Items { get; set; }

        /// <summary>
        /// Supplies the style data read in OnInitializedAsync and the Id passed to DownloadIssue
        /// for every card.
        /// </summary>
        [Parameter]
        public Widget Widget { get; set; }

        /// <summary>
        /// These three fields stay null until OnInitializedAsync assigns them.
        /// </summary>
        private WidgetStyleModel widgetStyle;
        private WidgetStyleModel[] componentStyles;
        private WidgetGeneralPropertiesModel componentProperties;

        /// <summary>
        /// async void, so a failure of a call below is caught here and shown in an alert.
        /// Checks run in order: connectivity, sign-in, permission; each failure stops before any
        /// navigation.
        /// </summary>
        protected async void DownloadIssue(string aticleId, string widgetId)
        {
            try
            {
                // The offline check runs only when there is no full internet access; if
                // CheckOfflineBehaviour returns true for the article, the later checks still run.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    var isSuccess = await _helper.CheckOfflineBehaviour(aticleId);
                    if (!isSuccess)
                    {
                        await Application.Current.MainPage.DisplayAlert("Offline", "You appear to be offline, please connect to the internet to login", "Close");
                        return;

                    }
                }
                // Read before the checks but used only when choosing the route at the end.
                var contentType = _appConfig.GetContentType;


                if (_appConfig.LoginRequire)
                {
                    var result = await _contentRepository.ValidateAuthentication();
                    if (result == false)
                    {
                        // Both ids are passed to the login route; for article "a1" and widget "w7"
                        // the target is "/ClientLogin/a1/w7".
                        navigation.NavigateTo($"/ClientLogin/{aticleId}/{widgetId}");
                        return;
                    }
                }

                if (_appConfig.GetConfigurationValue<bool>("NeedPermissionValidation"))
                {
                    // When no folder is found for the article, the permission check is skipped and
                    // navigation goes ahead.
                    var folder = await _contentRepository.GetFolderAsync(aticleId);

                    if (folder is not null)
                    {
                        // Permission is checked against the folder's ParentId, not the article's
                        // own id.
                        var result = await _contentService.ValidatePermission(folder.ParentId);

                        if (result == false)
                        {
                            await Application.Current.MainPage.DisplayAlert(Constants.NoPermissionTitle, Constants.NoPermissionMessage, "Close");
                            return;
                        }
                    }
                }

                // Stream-based content opens the carousel route with widget then article, for
                // example "content-carousel/StreamBased/w7/a1"; any other type opens
                // "SelectionDetails/a1".
                if (ContentTypes.StreamBased == contentType)
                {
                    navigation.NavigateTo($"content-carousel/StreamBased/{widgetId}/{aticleId}");
                }
                else
                {
                    navigation.NavigateTo($"SelectionDetails/{aticleId}");
                }

            }
            catch (Exception ex)
            {
                // Only the exception message is shown, and the user stays on the current page.
                await Application.Current.MainPage.DisplayAlert("Error", ex.Message, "Close");
            }
        }





        /// <summary>
        /// Sequence numbers are fixed literals, and the same numbers repeat on every loop pass, so
        /// the renderer can match each card's elements between renders.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "style", GenerateStyleSheet(widgetStyle));
            __builder.AddAttribute(2, "class", "col-container-nogap home-widget rt-large-image-carousel-widget");
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "style", "display: flex; justify-content: space-between;");
            __builder.AddAttribute(5, "class", "flex justify-between widget-title-container");
            __builder.OpenElement(6, "h1");
            // componentStyles is read at indices 0 to 5, covering the title, button, item strip,
            // image, name and summary, so it must hold at least six entries.
            __builder.AddAttribute(7, "style", GenerateStyleSheet(componentStyles[0]));
            __builder.AddContent(8, componentStyles[0].Label);
            __builder.CloseElement();
            __builder.AddMarkupContent(9, "\r\n        ");
            __builder.OpenElement(10, "button");
            __builder.AddAttribute(11, "style", GenerateStyleSheet(componentStyles[1]));
            __builder.AddAttribute(12, "class", "rt-widget-overlay widget-button");
            // The button shows ButtonText from the general properties.
            __builder.AddContent(13, componentProperties.ButtonText);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(14, "\r\n\r\n    ");
            __builder.OpenElement(15, "div");
            // The inline rules come after the generated style, so for the same CSS property the
            // appended values take precedence.
            __builder.AddAttribute(16, "style", GenerateStyleSheet(componentStyles[2]) + "; display: flex; overflow-x: scroll; gap: 12%");
            __builder.AddAttribute(17, "class", "widget-items widget-items-container");

            foreach (var item in Items)
            {
                __builder.OpenElement(18, "div");
                __builder.AddAttribute(19, "class", "widget-item-container");
                __builder.OpenElement(20, "a");
                // Each foreach pass has its own item variable, so every card's handler carries
                // that card's ArticleId. DownloadIssue returns void, so the callback does not wait
                // for the checks to finish.
                __builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DownloadIssue(item.ArticleId, Widget.Id)));
                __builder.OpenElement(22, "div");
                __builder.AddAttribute(23, "style", GenerateStyleSheet(componentStyles[3]) + "; width: 256px");
                __builder.AddAttribute(24, "class", "widget-image");
                __builder.OpenElement(25, "div");
                __builder.AddAttribute(26, "class", "widget-image p-relative");
                __builder.OpenElement(27, "img");
                __builder.AddAttribute(28, "class", "image-contain");
                __builder.AddAttribute(29, "style", GenerateStyleSheet(componentStyles[3]));
                // The image URL is built from the item's source and the configured CMS domain.
                __builder.AddAttribute(30, "src", GetImageSource(item.ImageSource, _appConfig.ReptileCMSDomain));
                __builder.CloseElement();

                // The download overlay is drawn only over items that are not yet downloaded.
                if (!item.IsDownloaded)
                {
                    __builder.OpenElement(31, "img");
                    __builder.AddAttribute(32, "src", GetOverlayIcon());
                    __builder.AddAttribute(33, "class", "download-overlay section-download-image");
                    __builder.CloseElement();
                }

                // These three closes end the inner image div, the styled image div and the anchor,
                // in that order.
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(34, "\r\n                ");
                // Holds the article name and summary, each in a full-width styled block.
                __builder.OpenElement(35, "div");
                __builder.AddAttribute(36, "class", "widget-text-container");
                __builder.OpenElement(37, "div");
                __builder.AddAttribute(38, "style", GenerateStyleSheet(componentStyles[4]) + "; width: 100%");
                __builder.OpenElement(39, "h4");
                __builder.AddAttribute(40, "class", "widget-title text-sm md:text-lg theme-font-color");
                __builder.AddContent(41, item.ArticleName);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(42, "\r\n                    ");
                __builder.OpenElement(43, "div");
                __builder.AddAttribute(44, "style", GenerateStyleSheet(componentStyles[5]) + "; width: 100%");
                __builder.OpenElement(45, "h4");
                __builder.AddAttribute(46, "class", "text-sm md:text-lg theme-font-color");
                __builder.AddContent(47, item.ArticleSummary);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }

            // Closes the item strip and then the outer widget div.
            __builder.CloseElement();
            __builder.CloseElement();
        }

        /// <summary>
        /// Runs once before the first render, so the style fields are set before BuildRenderTree
        /// reads them.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            widgetStyle = GetWidgetStyling(Widget);
            componentStyles = GetComponentStyling(Widget); 
            componentProperties = GetComponentProperties(Widget);
        }

        /// <summary>
        /// Always uses the stream-based route and skips the connectivity, sign-in and permission
        /// checks that DownloadIssue makes.
        /// </summary>
        private void NavigateToArticle(string aticleId, string widgetId)
        {
            navigation.NavigateTo($"content-carousel/StreamBased/{widgetId}/{aticleId}");
        }

       
    }
}
