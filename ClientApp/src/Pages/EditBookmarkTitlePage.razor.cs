using Microsoft.AspNetCore.Components;

namespace ClientApp.Pages;

/// <summary>
/// One bookmark field (EditType "Title" or the note) in a page of its own; Save goes back to /editBookmark/{EditType}/{EditTypeText}.
/// </summary>
[
    Route("/editBookmarkTitle/{EditType}"),
    Route("/editBookmarkTitle/{EditType}/{EditTypeText}"),
]
public class EditBookmarkTitlePage : ComponentBase
{
    [Parameter] public string EditType { get; set; }
    [Parameter] public string EditTypeText { get; set; }
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenComponent<TalsaFen.Client.Shared.EditBookmarkTitlePage>(0);
        builder.AddComponentParameter(1, "EditType", EditType);
        builder.AddComponentParameter(2, "EditTypeText", EditTypeText);
        builder.CloseComponent();
    }
}
