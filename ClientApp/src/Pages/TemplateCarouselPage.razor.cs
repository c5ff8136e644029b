/*
 * Serves /home, optionally with a GUID publication id, and picks which carousel component to
 * render from the configured publication id. Either way, the route's PublicationId is forwarded.
 */
using Microsoft.AspNetCore.Components;
using TalsaFen.Core.Services.Interfaces;

namespace ClientApp.Pages;

[
    Route("/home"),
    Route("/home/{PublicationId:guid}"),
]
public class TemplateCarouselPage:ComponentBase
{
    [Parameter] public Guid? PublicationId { get; set; }
    [Inject] IAppConfig _appConfig { get; set; }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
      

        // The choice depends on the app configuration, not on the route id, so /home/{id} renders
        // whichever variant the configuration selects. The return keeps the standard carousel from
        // rendering as well.
        if (_appConfig.PublicationId == "366d49e4-e8db-476a-b739-9168578bd452")
        {
           builder.OpenComponent<TalsaFen.Client.Pages.TALRARENTemplateCarouselPage>(0);
             builder.AddComponentParameter(1, "PublicationId", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Guid?>(PublicationId));
               builder.CloseComponent();
            return;
        }

        builder.OpenComponent<TalsaFen.Client.Pages.TemplateCarouselPage>(2);
        builder.AddComponentParameter(3, "PublicationId", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Guid?>(PublicationId));
        builder.CloseComponent();

    }
}
