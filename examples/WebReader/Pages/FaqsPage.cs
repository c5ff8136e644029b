/*
 * Serves /faqs by rendering the client's FAQ page with no parameters.
 */
using Microsoft.AspNetCore.Components;

namespace WebReader.Pages;

[Route("/faqs")]
public class FaqsPage : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenComponent<TalsaFen.Client.Pages.WebFAQsPage>(0);
        builder.CloseComponent();
    }
}
