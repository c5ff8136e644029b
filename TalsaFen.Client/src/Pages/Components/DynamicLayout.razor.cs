/*
 * Renders every widget of a layout as raw HTML blocks. Each time parameters are set it loads the
 * layout's widgets, fills each widget's HTML through the base class helpers (content properties,
 * then content styles, then container styles), and chains one render fragment per widget into
 * widgetFragment, which BuildRenderTree places inside a custom-layout div.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using TalsaFen.Client.ViewModels.Base;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Client.Pages.Components
{
    public class DynamicLayout : BaseWidgetViewModel
    {
        // Injected Services
        [Inject] private IContentRepository _contentRepository { get; set; }

        // Parameters
        [Parameter] public string Name { get; set; }
        [Parameter] public Layout Layout { get; set; }


        #region Render Fragments

        private RenderFragment? widgetFragment;

        #endregion

        // Builds the component's render tree
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "custom-layout");
            __builder.AddContent(2, widgetFragment);
            __builder.CloseElement();

        }
        protected override async Task OnParametersSetAsync()
        {
            // On first display the framework calls OnInitializedAsync itself and this calls it
            // again, so the first load runs twice.
            await OnInitializedAsync();
        }
        protected override async Task OnInitializedAsync()
        {
            // Any exception skips StateHasChanged and keeps the fragments added before it.
            try
            {
                if (Layout == null)
                {
                    // A null Layout keeps whatever fragments were built before.
                    return;
                }
                var widgets = await _contentRepository.GetLayoutWidgets(Layout.Id);

                // Reset before adding, so a repeated load replaces the widgets instead of
                // appending to them.
                widgetFragment = null;

                foreach (var widget in widgets)
                {
                    var widgetDataModel = GetWidgetData(widget);

                    string html = await FetchAndReplaceContentProperties(widgetDataModel.Contents, widget.HTML);

                    html = await FetchContentStyles(html, widgetDataModel.Contents);

                    html = await FetchContainerStyles(html, widgetDataModel.Properties.Styles);

                    // += chains delegates; rendering invokes them in order, one dynamic-container
                    // div per widget, each capturing its own html.
                    widgetFragment += (__builder2) =>
                    {
                        __builder2.OpenElement(3, "div");
                        __builder2.AddAttribute(4, "class", "dynamic-container");
                        __builder2.AddContent(5, (MarkupString)html);
                        __builder2.CloseElement();
                    };
                }
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception)
            {
            }
        }
    }
}
