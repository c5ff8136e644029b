/*
 * Renders a widget's list of articles as image cards with names and summaries. It can optionally
 * promote the first item to a larger featured card with a Read now button. Styles for the outer
 * box and four component slots are computed once on initialization from the Widget. Clicking any
 * card runs DownloadIssue, which sends unauthenticated users to the login route, optionally checks
 * folder permission, then navigates to the stream carousel or the details page depending on the
 * app's content type. A failed permission check sets error state that renders a GenericInfo popup
 * until its Close callback clears it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using TalsaFen.Client.Shared.Components;
using TalsaFen.Client.ViewModels.Base;
using TalsaFen.Core.Models;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.Models.Enums;
using TalsaFen.Core.RefreshServices.Interfaces;
using TalsaFen.Core.Services;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Client.Pages.Components
{
    public class WebLargeCollectionWidget : BaseWidgetViewModel, IDisposable
    {
        /// <summary>
        /// Articles in display order; with ShowSingleItem the first one becomes the featured card
        /// and is left out of the list.
        /// </summary>
        [Parameter]
        public List<WidgetContentModel> Items { get; set; }
        [Parameter]
        public Widget Widget { get; set; }
        [Parameter]
        public bool ShowSingleItem { get; set; }

        /// <summary>
        /// Computed in OnInitializedAsync from Widget and applied to the outer div.
        /// </summary>
        private WidgetStyleModel widgetStyle;
        /// <summary>
        /// Indexed 0 to 3 by BuildRenderTree: list container, image box and image, article name,
        /// article summary. It therefore needs at least four entries.
        /// </summary>
        private WidgetStyleModel[] componentStyles;

        /// <summary>
        /// When true, BuildRenderTree appends the permission popup; DownloadIssue sets it and
        /// ClosePopupEventTriggered clears it.
        /// </summary>
        private bool hasError;
        public string errorMessage;
        public string errorTitle;

        [Inject]
        private NavigationManager navigation { get; set; }
        [Inject]
        private IRefreshWebHeaderService _refreshWebHeaderService { get; set; }
        [Inject]
        private IDeduplicationService _deplicationService { get; set; }
        [Inject]
        private IAppConfig _appConfig { get; set; }
        [Inject]
        private IContentService _contentService { get; set; }
        [Inject]
        private IContentRepository _contentRepository { get; set; }
        

        /// <summary>
        /// Declared async void because the click lambdas call it without awaiting. Blazor
        /// re-renders when the lambda returns at the first await, so later state changes must
        /// request their own render, as the permission branch does.
        /// </summary>
        protected async void DownloadIssue(string aticleId, string widgetId)
        {
            ContentTypes contentType = _appConfig.GetContentType;

            //Dont launch any popup and directly go to the article.

            if (!await _contentRepository.WebValidateAuthentication())
            {
                // Authentication is always checked here. The login route carries both ids so login
                // can lead back to this article.
                navigation.NavigateTo($"/ClientLogin/{aticleId}/{widgetId}");
               
                return;
            }

            // Download issue
            // Need to check the permission here.
            if (_appConfig.GetConfigurationValue<bool>("NeedPermissionValidation"))
            {
                // The folder is looked up by article id; when none is found, the permission check
                // is skipped and navigation proceeds.
                var folder = await _contentRepository.GetFolderAsync(aticleId);

                if (folder != null)
                {
                    // Permission is validated against the folder's parent id, not the folder
                    // itself.
                    var validated = await _contentService.ValidatePermission(folder.ParentId);

                    if (!validated)
                    {
                        hasError = true;
                        errorTitle = Constants.NoPermissionTitle;
                        errorMessage = Constants.NoPermissionMessage;
                        // InvokeAsync runs StateHasChanged on the renderer's context, which shows
                        // the popup after the awaits above.
                        await InvokeAsync(StateHasChanged);
                        return;
                    }
                }
            }

            // Stream apps open the carousel for this widget at the chosen article; all other
            // content types go to the details page with only the article id.
            if (ContentTypes.Stream == contentType)
            {
                navigation.NavigateTo($"content-carousel/Stream/{widgetId}/{aticleId}");
            }
            else
            {
                navigation.NavigateTo($"SelectionDetails/{aticleId}");
            }
        }

        

        private async Task ClosePopupEventTriggered()
        {
            // Passed as an EventCallback, so Blazor re-renders after it returns and the popup
            // disappears.
            hasError = false;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", GenerateStyleSheet(widgetStyle));
            builder.AddAttribute(2, "class", "col-container-nogap home-widget rt-large-image-list-widget");

            // Example: five items with ShowSingleItem true give one featured card and four list
            // cards; with it false, all five go in the list. With an empty list and ShowSingleItem
            // true, nothing is featured and Skip yields nothing.
            int skipCount = ShowSingleItem ? 1 : 0;
            if (Items.Count > 0 && ShowSingleItem)
            {
                var firstItem = Items[0];

                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "single-widget-container-one");

                builder.OpenElement(5, "a");
                // Reads Items[0] when clicked rather than firstItem, so it uses whatever list is
                // current at click time.
                builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DownloadIssue(Items[0].ArticleId, Widget.Id)));
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "style", GenerateStyleSheet(componentStyles[1]));
                builder.AddAttribute(9, "class", "widget-image-box-one");
                builder.OpenElement(10, "img");
                // The image source is resolved together with the configured ReptileCMSDomain.
                builder.AddAttribute(11, "src", GetImageSource(firstItem.ImageSource, _appConfig.ReptileCMSDomain));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(12, "\r\n            ");

                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "widget-text-container-lc-one");
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "style", GenerateStyleSheet(componentStyles[2]));
                builder.OpenElement(17, "h4");
                builder.AddContent(18, firstItem.ArticleName);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(19, "\r\n                ");
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "style", GenerateStyleSheet(componentStyles[3]));
                builder.OpenElement(22, "h4");
                // The featured summary uses an h4 with its own class, while list cards use a p.
                builder.AddAttribute(23, "class", "article-summary-one");
                builder.AddContent(24, firstItem.ArticleSummary);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(25, "\r\n                ");
                builder.OpenElement(26, "button");
                builder.AddAttribute(27, "class", "single-widget-button");
                builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DownloadIssue(Items[0].ArticleId, Widget.Id)));
                builder.AddContent(29, "Read now");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "style", GenerateStyleSheet(componentStyles[0]));
            builder.AddAttribute(32, "class", "widget-items-container-lc");
            // The same sequence numbers repeat for every item, since each iteration opens an
            // identical element structure.
            foreach (var item in Items.Skip(skipCount))
            {
                builder.OpenElement(33, "div");
                builder.AddAttribute(34, "class", "single-widget-container");

                builder.OpenElement(35, "a");
                // item is a fresh variable per foreach iteration, so each card's handler keeps its
                // own article id.
                builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DownloadIssue(item.ArticleId, Widget.Id)));
                builder.OpenElement(37, "div");
                builder.AddAttribute(38, "style", GenerateStyleSheet(componentStyles[1]));
                builder.AddAttribute(39, "class", "widget-image-box");
                builder.OpenElement(40, "img");
                builder.AddAttribute(41, "class", "widget-image-mag");
                builder.AddAttribute(42, "style", GenerateStyleSheet(componentStyles[1]));
                builder.AddAttribute(43, "src", GetImageSource(item.ImageSource, _appConfig.ReptileCMSDomain));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(44, "\r\n                ");

                builder.OpenElement(45, "div");
                builder.AddAttribute(46, "class", "widget-text-container-lc");
                builder.OpenElement(47, "div");
                builder.AddAttribute(48, "style", GenerateStyleSheet(componentStyles[2]));
                builder.OpenElement(49, "h4");
                builder.AddContent(50, item.ArticleName);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(51, "\r\n                    ");
                builder.OpenElement(52, "div");
                builder.AddAttribute(53, "style", GenerateStyleSheet(componentStyles[3]));
                builder.OpenElement(54, "p");
                builder.AddAttribute(55, "class", "article-summary");
                builder.AddContent(56, item.ArticleSummary);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();

            // The popup is rendered as a sibling after the widget's outer div, not inside it.
            if (hasError)
            {
                builder.OpenComponent<GenericInfo>(57);
                builder.AddComponentParameter(58, "Title", errorTitle);
                builder.AddComponentParameter(59, "Message", errorMessage);
                builder.AddComponentParameter(60, "Close", EventCallback.Factory.Create(this, ClosePopupEventTriggered));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Styles are computed only here, so a Widget parameter changed after initialization keeps
        /// the old styling. The call below switches the header refresh flag off.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            widgetStyle = GetWidgetStyling(Widget);
            componentStyles = GetComponentStyling(Widget);

            _refreshWebHeaderService.CallRequestRefresh(false);
            
        }

        public void Dispose()
        {
        }

        private void NavigateToArticle(string aticleId, string widgetId) =>
           navigation.NavigateTo($"content-carousel/Stream/{widgetId}/{aticleId}");

    }
}
