/*
 * Home route page. On first use it installs content through ContentService and shows a loader
 * meanwhile; once content exists it renders the carousel for the optional publication id.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using TalsaFen.Core.Services.Interfaces;
using TalsaFen.Core.Services.Logic;

namespace WebReader.Pages;

/// <summary>
/// The publications' issue covers and widgets. The first visit installs the publication as the app's
/// loader does, with the app's own content type (WebReader:InstallContentType), then reloads.
/// </summary>
[
    Route("/"),
    Route("/home"),
    Route("/home/{PublicationId:guid}"),
]
public class HomePage : ComponentBase
{
    /// <summary>
    /// Static, so all visits in this process share it. Only one install runs at a time, and a visit
    /// that waited finds the content installed and skips the install.
    /// </summary>
    static readonly SemaphoreSlim Installing = new(1, 1);

    [Parameter] public Guid? PublicationId { get; set; }
    [Inject] IContentRepository _contentRepository { get; set; }
    [Inject] IConfiguration _configuration { get; set; }
    [Inject] IServiceProvider _services { get; set; }
    [Inject] NavigationManager _navigation { get; set; }

    bool installed;

    protected override async Task OnInitializedAsync()
    {
        await Installing.WaitAsync();
        try
        {
            // Any stored version date counts as installed.
            installed = await _contentRepository.GetVersionDateByIdAsync() != null;
            if (!installed)
            {
                // Added last, the in-memory ContentType overrides any ContentType in the base
                // configuration.
                var settings = new ConfigurationBuilder().AddConfiguration(_configuration)
                    .AddInMemoryCollection([new("ContentType", _configuration["WebReader:InstallContentType"])]).Build();
                // A forced reload restarts the page, which then finds the content installed; if
                // the install returns false, the loader stays.
                if (await ActivatorUtilities.CreateInstance<ContentService>(_services, settings, new AppConfig(settings)).InstantiateContentAsync(true))
                    _navigation.NavigateTo(_navigation.Uri, true);
            }
        }
        finally
        {
            // Released in finally, so a failed install does not block later visits.
            Installing.Release();
        }
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        if (!installed)
        {
            builder.AddMarkupContent(0, "<div class=\"loading-content-plane\"><div class=\"blueRoundLoader\"></div></div>");
            return;
        }
        builder.OpenComponent<TalsaFen.Client.Pages.WebTemplateCarouselPage>(1);
        builder.AddComponentParameter(2, "PublicationId", PublicationId);
        builder.CloseComponent();
    }
}
