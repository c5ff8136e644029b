/*
 * Renders one named widget from a named layout and lets page scripts toggle the flyout menu.
 * OnInitializedAsync looks up the layout by LayoutName, picks the widget whose Name equals
 * WidgetName, builds its HTML through the base class helpers and wraps it in a fragment. When a
 * widget is found it also subscribes to the custom-widget refresh event, which only re-renders the
 * existing markup. After the first render it gives JavaScript a DotNetObjectReference, through
 * which FlyoutMenuHelper calls ToggleFlyoutMenu.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using TalsaFen.Client.ViewModels.Base;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.RefreshServices.Interfaces;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Client.Pages.Components
{
    public class DynamicWidget : BaseWidgetViewModel, IDisposable
    {
        // Injected Services
        [Inject] private IRefreshCustomWidgetsService _refreshCustomWidgetService { get; set; }
        [Inject] private IRefreshFlyoutMenuService _refreshFlyoutMenuService { get; set; }
        [Inject] private IJSRuntime _js { get; set; }
        [Inject] private IContentRepository _contentRepository { get; set; }


        // Parameters
        [Parameter] public string LayoutName { get; set; }
        [Parameter] public string WidgetName { get; set; }


        #region Razor Components

        // This an instance of a widget that will become the contents.

        private RenderFragment? widgetFragment;
        private LayoutWidget widget;

        #endregion

        // Create a DotNetObjectReference for the current instance 
        private DotNetObjectReference<DynamicWidget> dotNetHelper;
        /// <summary>
        /// Stays null when no widget was found, so no subscription is made.
        /// </summary>
        private Action _refreshHandler;

        // Builds the component's render tree
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.AddContent(0, widgetFragment);
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The helper is created and handed to JavaScript once, after the first render.
            if (firstRender)
            {
                // Create a DotNetObjectReference for the current instance 
                dotNetHelper = DotNetObjectReference.Create(this);

                // Register the callback to be called from JavaScript
                await _js.InvokeVoidAsync("FlyoutMenuHelper.setDotNetHelper", dotNetHelper);

            }
        }
        protected override async Task OnInitializedAsync()
        {

            var layout = await _contentRepository.GetLayout(LayoutName);

            // A missing layout leaves widgetFragment null and makes no subscription.
            if (layout == null)
            {
                return;
            }
            var widgets = await _contentRepository.GetLayoutWidgets(layout.Id);

            // First exact name match wins; later widgets with the same name are ignored.
            widget = widgets.Where(x => x.Name == WidgetName).FirstOrDefault();

            widgetFragment = null;

            string html;

            if (widget != null)
            {
                var widgetDataModel = GetWidgetData(widget);

                html = await FetchAndReplaceContentProperties(widgetDataModel.Contents, widget.HTML);

                html = await FetchContentStyles(html, widgetDataModel.Contents);

                html = await FetchContainerStyles(html, widgetDataModel.Properties.Styles);

                // The fragment captures html, so later renders reuse the same markup without
                // rebuilding it.
                widgetFragment += (__builder2) =>
                {
                    __builder2.OpenElement(1, "div");
                    __builder2.AddAttribute(2, "class", "dynamic-container");
                    __builder2.AddContent(3, (MarkupString)html);
                    __builder2.CloseElement();
                };

                // Kept in a field so Dispose removes the same delegate instance.
                _refreshHandler = async () => await Refresh();
                _refreshCustomWidgetService.RefreshRequested += _refreshHandler;

                // Only reached when a widget was found.
                await InvokeAsync(StateHasChanged);
            }
        }

        [JSInvokable]
        public void ToggleFlyoutMenu()
        {
            // Called from JavaScript; the flyout service notifies its own subscribers.
            _refreshFlyoutMenuService.CallRequestRefresh();
        }

        private async Task Refresh()
        {
            // Re-renders the existing fragment; the widget HTML is not reloaded.
            await InvokeAsync(StateHasChanged);
        }

        public void Dispose()
        {
            // When no widget was found _refreshHandler is null, and removing a null delegate
            // leaves the event unchanged.
            _refreshCustomWidgetService.RefreshRequested -= _refreshHandler;
        }
    }
}
