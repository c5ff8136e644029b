/*
 * Renders Items as MudBlazor expansion panels with MultiExpansion off, so opening one panel closes
 * the one that was open.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace TalsaFen.Client.Pages
{
    /// <summary>
    /// A list of titled entries, one open at a time, each showing its HTML content when opened.
    /// </summary>
    public class AccordionPage : ComponentBase
    {
        public class AccordionItem
        {
            public string Title { get; set; }
            public string Content { get; set; }
        }

        [Parameter] public List<AccordionItem> Items { get; set; } = [];

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudExpansionPanels>(0);
            builder.AddComponentParameter(1, "MultiExpansion", false);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(panels =>
            {
                // The loop emits frames 3 to 6 once per item, so an empty list leaves the panels
                // container with no panels in it.
                foreach (var item in Items)
                {
                    panels.OpenComponent<MudExpansionPanel>(3);
                    panels.AddComponentParameter(4, "Text", item.Title);
                    // Content is added as raw markup rather than escaped text, so tags in it
                    // render as elements instead of showing as text.
                    panels.AddAttribute(5, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(6, item.Content)));
                    panels.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }
    }
}
