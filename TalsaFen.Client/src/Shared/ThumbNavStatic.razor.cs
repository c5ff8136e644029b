/*
 * Renders a fixed thumb navigation bar as raw HTML and lets JavaScript route clicks back into
 * .NET. During initialization, IAppConfig.HasTopic chooses one of two markup strings, which is
 * wrapped in a render fragment. After the first render, a DotNetObjectReference to the component
 * goes to NavigationHelper.setDotNetHelper so script can call Navigate. The component re-renders
 * whenever IRefreshCustomWidgetsService raises RefreshRequested, and Dispose removes that
 * subscription.
 */
using TalsaFen.Client.ViewModels.Base;
using TalsaFen.Core.RefreshServices.Interfaces;
using TalsaFen.Core.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace TalsaFen.Client.Shared
{
    public partial class ThumbNavStatic : BaseWidgetViewModel, IDisposable
	{
        [Inject]
        private IAppConfig _appConfig { get; set; }
        [Inject]
        private IRefreshFlyoutMenuService _refreshFlyoutMenuService { get; set; }
        [Inject]
        private NavigationManager _navigationManager { get; set; }
        [Inject]
        private IJSRuntime _js { get; set; }
        [Inject]
        private IRefreshCustomWidgetsService _refreshCustomWidgetService { get; set; }
        [Inject]
        private IContentRepository _contentRepository { get; set; }
        [Parameter]
        public string LayoutName { get; set; }
        [Parameter]
        public string WidgetName { get; set; }
        [Parameter]
        public bool IsFlyout { get; set; }

        private string active = string.Empty;
        private DotNetObjectReference<ThumbNavStatic> dotNetHelper;
        private RenderFragment widgetFragment;
        private Action _refreshHandler;

        protected async override Task OnAfterRenderAsync(bool firstRender)
        {
            // The firstRender check registers the reference with script once, not again on every
            // later render.
            if (firstRender)
            {
                dotNetHelper = DotNetObjectReference.Create(this);
                await _js.InvokeVoidAsync("NavigationHelper.setDotNetHelper", dotNetHelper);
            }
        }

        protected async override Task OnInitializedAsync()
        {
            // With HasTopic the five-item layout, including the picker route and fixed image
            // paths, is used; otherwise the four-item layout takes its icons from configuration.
            var thumbNav = _appConfig.HasTopic ? ThumbNavHTMLWithTopic() : ThumbNavHTML();
            widgetFragment += builder =>
            {
                // The sequence numbers are fixed for this call site so the renderer can diff the
                // element across renders. The MarkupString cast makes the string render as HTML
                // instead of encoded text.
                builder.OpenElement(6, "div");
                builder.AddContent(7, (MarkupString)thumbNav);
                builder.CloseElement();
            };


            // The lambda is kept in a field so Dispose can remove the same delegate instance; a
            // new lambda there would not match, and the subscription would stay.
            _refreshHandler = async () =>
            {
                await Refresh();
            };
            _refreshCustomWidgetService.RefreshRequested += _refreshHandler;
            await InvokeAsync(StateHasChanged);
        }

        private async Task Refresh()
        {
            await InvokeAsync(StateHasChanged);
        }

        public void Dispose()
        {
            // Without this removal the service keeps a reference to the disposed component and
            // keeps asking it to re-render.
            _refreshCustomWidgetService.RefreshRequested -= _refreshHandler;
        }

        /// <summary>
        /// Script calls this by the name "Navigate" through the reference registered after the
        /// first render. bool.Parse accepts "True" or "False" in any case, the form IsFlyout takes
        /// in the markup, and throws FormatException for anything else.
        /// </summary>
        [JSInvokable("Navigate")]
        public void Navigate(string link, string closeFlyout)
        {
            // forceLoad false keeps navigation client-side, and replace false adds a history
            // entry.
            _navigationManager.NavigateTo(link, false, false);
            if (bool.Parse(closeFlyout))
            {
                _refreshFlyoutMenuService.CallRequestRefresh();
            }
        }

        private string ThumbNavHTMLWithTopic()
        {
            // IsFlyout is interpolated as True or False into each onclick call. Each item passes
            // its route and the id of its own image.
            return $"<ul class='nav__list'>\r\n            <li class='nav__item'>\r\n                <a onclick=\"NavigationHelper.navigateStatic('/home', 'nav__image1', '{IsFlyout}')\">\r\n                    <img src=\"Images/Default/homeBlue.svg\" class='nav__image' id='nav__image1'/>\r\n                </a>\r\n            </li>\r\n            <li class='nav__item'>\r\n                <a onclick=\"NavigationHelper.navigateStatic('/picker', 'nav__image2', '{IsFlyout}')\">\r\n                   <img src=\"Images/Default/topicGrey.svg\" class='nav__image' id='nav__image2'/>\r\n                </a>\r\n            </li>\r\n            <li class='nav__item'>\r\n                <a onclick=\"NavigationHelper.navigateStatic('/settings', 'nav__image3', '{IsFlyout}')\">\r\n                   <img src=\"Images/Default/settingGrey.svg\" class='nav__image' id='nav__image3'/>\r\n                </a>\r\n            </li>\r\n            <li class='nav__item'>\r\n                <a onclick=\"NavigationHelper.navigateStatic('/help', 'nav__image4', '{IsFlyout}')\">\r\n                   <img src=\"Images/Default/helpGrey.svg\" class='nav__image' id='nav__image4'/>\r\n                </a>\r\n            </li>\r\n            <li class='nav__item'>\r\n                <a onclick=\"NavigationHelper.navigateStatic('/search2', 'nav__image5', '{IsFlyout}')\">\r\n                   <img src=\"Images/Default/searchGrey.svg\" class='nav__image' id='nav__image5'/>\r\n                </a>\r\n            </li>\r\n        </ul>";

        }

        private string ThumbNavHTML()
        {
            // The picker entry is left out, but the ids keep their numbers: nav__image2 is absent,
            // and settings, help and search use the same ids as in the topic layout.
            return $"<ul class='nav__list'>\r\n            <li class='nav__item'>\r\n                <a onclick=\"NavigationHelper.navigate('/home', 'nav__image1', '{IsFlyout}')\">\r\n                    <img src=\"{_appConfig.HomeIcon}\" class='nav__image' id='nav__image1'/>\r\n                </a>\r\n            </li>\r\n            <li class='nav__item'>\r\n                <a onclick=\"NavigationHelper.navigate('/settings', 'nav__image3', '{IsFlyout}')\">\r\n                   <img src=\"{_appConfig.SettingsIcon}\" class='nav__image' id='nav__image3'/>\r\n                </a>\r\n            </li>\r\n            <li class='nav__item'>\r\n                <a onclick=\"NavigationHelper.navigate('/help', 'nav__image4', '{IsFlyout}')\">\r\n                   <img src=\"{_appConfig.HelpIcon}\" class='nav__image' id='nav__image4'/>\r\n                </a>\r\n            </li>\r\n            <li class='nav__item'>\r\n                <a onclick=\"NavigationHelper.navigate('/search2', 'nav__image5', '{IsFlyout}')\">\r\n                   <img src=\"{_appConfig.SearchIcon}\" class='nav__image' id='nav__image5'/>\r\n                </a>\r\n            </li>\r\n        </ul>";

        }
    }
}
