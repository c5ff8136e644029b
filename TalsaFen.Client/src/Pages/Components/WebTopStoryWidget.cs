/*
 * Renders one article as a featured top-story card with image, title, summary and a Read now
 * button, styled from the Widget's component styles computed at initialization. Both the image
 * link and the button run DownloadIssue. It checks login only when the app requires it, optionally
 * validates folder permission, then routes to the stream-based carousel or the details page. A
 * failed permission check sets error fields and shows a GenericInfo popup, which
 * ClosePopupEventTriggered dismisses.
 */
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using TalsaFen.Client.Shared.Components;
using TalsaFen.Client.ViewModels.Base;
using TalsaFen.Core.Models;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.Models.Enums;
using TalsaFen.Core.RefreshServices.Interfaces;
using TalsaFen.Core.Services;
using TalsaFen.Core.Services.Interfaces;
using System.Threading.Tasks;

namespace TalsaFen.Client.Pages.Components
{
    public class WebTopStoryWidget : BaseWidgetViewModel
    {
        [Parameter]
        public WidgetContentModel Item { get; set; }
        [Parameter]
        public Widget Widget { get; set; }

        private WidgetStyleModel widgetStyle;
        /// <summary>
        /// BuildRenderTree reads entries 1 to 3: image box, article name and summary.
        /// </summary>
        private WidgetStyleModel[] componentStyles;
        /// <summary>
        /// Drives the GenericInfo popup in BuildRenderTree; DownloadIssue sets it on a failed
        /// permission check.
        /// </summary>
        private bool hasError;
        public string errorMessage;
        public string errorTitle;

        [Inject]
        private IConfiguration _configuration { get; set; }
        [Inject]
        private ILocalStorageService _localStorage { get; set; }
        [Inject]
        private IContentService _contentService { get; set; }
        [Inject]
        private IRefreshInstallProgressService _refreshService { get; set; }
        [Inject]
        private NavigationManager navigation { get; set; }
        [Inject]
        private IDeduplicationService _deplicationService { get; set; }
        [Inject]
        private IAppConfig _appConfig { get; set; }
        [Inject]
        private IContentRepository _contentRepository { get; set; }
        

        /// <summary>
        /// Styles are computed once, so a later change to Widget does not restyle the card.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            widgetStyle = GetWidgetStyling(Widget);
            componentStyles = GetComponentStyling(Widget);
            
        }

        /// <summary>
        /// Declared async void so the click lambdas can call it without awaiting. The render
        /// triggered by the click happens at the first await, so the error branch requests its own
        /// render.
        /// </summary>
        protected async void DownloadIssue(string aticleId, string widgetId)
        {
            ContentTypes contentType = _appConfig.GetContentType;

            //Dont launch any popup and directly go to the article.
            if (_appConfig.LoginRequire)
            {
                // Authentication is checked only when LoginRequire is set; otherwise signed-out
                // users go straight on to the permission step.
                if (!await _contentRepository.WebValidateAuthentication())
                {
                    navigation.NavigateTo($"/ClientLogin/{aticleId}/{widgetId}");

                    return;
                }
            }
            
            // Need to check the permission here.
            if (_appConfig.GetConfigurationValue<bool>("NeedPermissionValidation"))
            {
                // A missing folder skips the permission check; otherwise the check runs against
                // the folder's parent id.
                var folder = await _contentRepository.GetFolderAsync(aticleId);

                if (folder != null)
                {
                    var validated = await _contentService.ValidatePermission(folder.ParentId);

                    if (!validated)
                    {
                        hasError = true;
                        errorTitle = Constants.NoPermissionTitle;
                        errorMessage = Constants.NoPermissionMessage;
                        // InvokeAsync runs StateHasChanged on the renderer's context so the popup
                        // appears after the awaits.
                        await InvokeAsync(StateHasChanged);
                        return;
                    }
                }
            }

            // Stream apps use the StreamBased carousel route with the widget id, then the article
            // id; other content types open the details page.
            if (ContentTypes.Stream == contentType)
            {
                navigation.NavigateTo($"content-carousel/StreamBased/{widgetId}/{aticleId}");
            }
            else
            {
                navigation.NavigateTo($"SelectionDetails/{aticleId}");
            }
        }

        private async Task ClosePopupEventTriggered()
        {
            // Blazor re-renders after this callback, which removes the popup.
            hasError = false;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // A null Item renders no card, but the popup below can still appear.
            if (Item != null)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "single-widget-container-one");

                builder.OpenElement(2, "a");
                // The image link and the button both trigger the same handler with Item's article
                // id, read at click time.
                builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DownloadIssue(Item.ArticleId, Widget.Id)));
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "style", GenerateStyleSheet(componentStyles[1]));
                builder.AddAttribute(6, "class", "widget-image-box-one");
                builder.OpenElement(7, "img");
                builder.AddAttribute(8, "src", GetImageSource(Item.ImageSource, _appConfig.ReptileCMSDomain));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(9, "\r\n        ");

                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "widget-text-container-lc-one");
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "style", GenerateStyleSheet(componentStyles[2]));
                builder.OpenElement(14, "h4");
                builder.AddContent(15, Item.ArticleName);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(16, "\r\n            ");
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "style", GenerateStyleSheet(componentStyles[3]));
                builder.OpenElement(19, "h4");
                builder.AddAttribute(20, "class", "article-summary-one");
                builder.AddContent(21, Item.ArticleSummary);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(22, "\r\n            ");
                builder.OpenElement(23, "button");
                builder.AddAttribute(24, "class", "single-widget-button");
                builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DownloadIssue(Item.ArticleId, Widget.Id)));
                builder.AddContent(26, "Read now");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }

            // The popup follows the card as a sibling element rather than nesting inside it.
            if (hasError)
            {
                builder.OpenComponent<GenericInfo>(27);
                builder.AddComponentParameter(28, "Title", errorTitle);
                builder.AddComponentParameter(29, "Message", errorMessage);
                builder.AddComponentParameter(30, "Close", EventCallback.Factory.Create(this, ClosePopupEventTriggered));
                builder.CloseComponent();
            }
        }
    }
}
