/*
 * Builds a thumb navigation bar whose links come from a stored layout widget. Initialization looks
 * up the layout named by LayoutName and picks its widget named WidgetName. That widget's contents
 * and a markup template go through FetchAndReplaceContentProperties, and the returned string
 * renders as raw HTML. After the first render the component registers itself with
 * NavigationHelper.setDotNetHelper so script can call Navigate. RefreshRequested triggers
 * re-renders until Dispose unsubscribes.
 */
using TalsaFen.Client.ViewModels.Base;
using TalsaFen.Core.RefreshServices.Interfaces;
using TalsaFen.Core.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using TalsaFen.Core.Models.Database;
using System.Threading.Tasks;
using System.Linq;

namespace TalsaFen.Client.Shared
{
    public partial class ThumbNavV2 : BaseWidgetViewModel, IDisposable
	{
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

        private string active = string.Empty;
        [Parameter]
        public string LayoutName { get; set; }
        [Parameter]
        public string WidgetName { get; set; }
        [Parameter]
        public bool IsFlyout { get; set; }

        private DotNetObjectReference<ThumbNavV2> dotNetHelper;
        private RenderFragment widgetFragment;
        private Action _refreshHandler;

        protected async override Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                dotNetHelper = DotNetObjectReference.Create(this);
                await _js.InvokeVoidAsync("NavigationHelper.setDotNetHelper", dotNetHelper);
            }
        }

        protected async override Task OnInitializedAsync()
        {
            // A null LayoutName is looked up as the empty string. When no layout comes back, the
            // method returns with no fragment and no refresh subscription.
            var currentLayout = await _contentRepository.GetLayout(LayoutName ?? string.Empty);
            if (currentLayout is null)
            { return; }


            var layoutWidgets = await _contentRepository.GetLayoutWidgets(currentLayout.Id!);
            // Names are compared with ordinal ==; if several widgets share a name, only the first
            // is used.
            var currentLayoutWidget = layoutWidgets.Where(x => x.Name == WidgetName).FirstOrDefault();

            // With no matching widget nothing renders and _refreshHandler stays null, so the
            // removal in Dispose leaves the event unchanged.
            if (currentLayoutWidget is not null)
            { 
                var data = GetWidgetData(currentLayoutWidget);

                // The template is built before this call, so IsFlyout is already written into it
                // as True or False.
                var html = await FetchAndReplaceContentProperties(data.Contents, ThumbNavHTML());

                widgetFragment += builder =>
                {
                    builder.OpenElement(4, "div");
                    builder.AddContent(5, (MarkupString)html);
                    builder.CloseElement();
                };
            
                // The handler is kept in a field so Dispose removes the same delegate it added.
                _refreshHandler = async () =>
                {
                    await Refresh();
                };
                _refreshCustomWidgetService.RefreshRequested += _refreshHandler;

                await InvokeAsync(StateHasChanged);
            }
        }

        private async Task Refresh()
        {
            await InvokeAsync(StateHasChanged);
        }

        public void Dispose()
        {
            _refreshCustomWidgetService.RefreshRequested -= _refreshHandler;
        }

        [JSInvokable("Navigate")]
        public void Navigate(string link, string closeFlyout)
        {
            _navigationManager.NavigateTo(link, false, false);
            // bool.Parse throws FormatException unless closeFlyout reads true or false, ignoring
            // case.
            if (bool.Parse(closeFlyout))
            {
                _refreshFlyoutMenuService.CallRequestRefresh();
            }
        }

        private string ThumbNavHTML()
        {
            // Each quadrupled brace in the interpolated string escapes to a double brace. Every
            // link therefore comes out as the literal {{link}} in the markup given to
            // FetchAndReplaceContentProperties. Only nav-link1 starts with the active-link class.
            return $"<ul class='nav__list'>\r\n            <li class='nav__item'>\r\n                <a onclick=\"NavigationHelper.navigate('{{{{link}}}}', 'nav-link1', '{IsFlyout}')\" class='nav__link nav-link1 active-link'>\r\n                    <i class='bx bx-home-alt nav__icon'></i>\r\n                    <span class='nav__name'>Home</span>\r\n                </a>\r\n            </li>\r\n            <li class='nav__item'>\r\n                <a onclick=\"NavigationHelper.navigate('{{{{link}}}}', 'nav-link2', '{IsFlyout}')\" class='nav__link nav-link2'>\r\n                    <i class='bx bx-cog nav__icon'></i>\r\n                    <span class='nav__name'>Settings</span>\r\n                </a>\r\n            </li>\r\n            <li class='nav__item'>\r\n                <a onclick=\"NavigationHelper.navigate('{{{{link}}}}', 'nav-link3', '{IsFlyout}')\" class='nav__link nav-link3'>\r\n                    <i class='bx bx-help-circle nav__icon'></i>\r\n                    <span class='nav__name'>Help</span>\r\n                </a>\r\n            </li>\r\n            <li class='nav__item'>\r\n                <a onclick=\"NavigationHelper.navigate('{{{{link}}}}', 'nav-link4', '{IsFlyout}')\" class='nav__link nav-link4'>\r\n                    <i class='bx bx-search-alt-2 nav__icon'></i>\r\n                    <span class='nav__name'>Search</span>\r\n                </a>\r\n            </li>\r\n        </ul>";
        }
    }
}
