/*
 * Shows the widgets that belong to Id in a carousel with one slide at a time. After the first
 * render it asks JavaScript to show the header and builds carousel settings whose direction
 * follows the app's Arabic setting. If AppSettings are in local storage, it parses their
 * publication ID and loads the widget list from the content repository. It then renders again and
 * tells the content service about the back button for this Id. BuildRenderTree draws nothing while
 * the list is empty; otherwise it passes configurations, the publication ID and the widgets to the
 * carousel, with MudBlazor skeletons as its loading view.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using MudBlazor;
using TalsaFen.Client.Pages.Components;
using TalsaFen.Core.Models;
using TalsaFen.Core.Models.Account;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WMBlazorSlickCarousel.WMBSC;

namespace TalsaFen.Client.Pages;

public class MoreContentPage : ComponentBase
{
    [Parameter]
    public string Id { get; set; }

    [Inject] private IContentRepository contentRepository { get; set; }
    [Inject] private IContentService _contentService { get; set; }
    [Inject] private Blazored.LocalStorage.ILocalStorageService localStorage { get; set; }
    [Inject] private IConfiguration Configuration { get; set; }
    [Inject] private IJSRuntime _jsRuntime { get; set; }
    [Inject] private IAppConfig _appConfig { get; set; }

    private Guid publicationId;

    /// <summary>
    /// Set by the reference capture once the carousel has rendered, and null before that.
    /// </summary>
    public BlazorSlickCarousel theCarousel;
    public WMBSCInitialSettings configurations;
    /// <summary>
    /// Starts empty, so the first render draws nothing and Count can be read before loading.
    /// </summary>
    private List<Widget> widgets = new();

    /// <summary>
    /// Called after the component has rendered. Used to initialize the carousel.
    /// </summary>
    /// <param name="firstRender">Indicates whether this is the first time the component has rendered.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await _jsRuntime.InvokeVoidAsync("showHeaderIfMissing");
            var ArabicLanguage = false;
            ArabicLanguage = _appConfig.IsItArabicLanguage;
            // Assigned before widgets load, so the settings are in place for the first render that
            // builds the carousel. rtl reverses the slide direction for Arabic.
            configurations = new()
            {
                arrows = false,
                dots = false,
                slidesToShow = 1,
                slidesToScroll = 1,
                infinite = false,
                rtl = ArabicLanguage
            };

            // With no stored AppSettings entry, widgets stays empty and the page stays blank, but
            // the later render and the back button call still run.
            if (await localStorage.ContainKeyAsync("AppSettings"))
            {
                var settings = await localStorage.GetItemAsync<AppSettingsModel>("AppSettings");
                // A missing publication ID ends the method here, so both the render and the back
                // button call are skipped.
                if (settings?.PublicationId == null) return;
                // Guid.Parse throws a FormatException if the stored text is not a GUID.
                publicationId = Guid.Parse(settings.PublicationId);

                widgets = await GetWidgets(Id);
            }
            await InvokeAsync(() => StateHasChanged());

            // Runs after the render, with the page Id as the last argument.
            _contentService.CallBackButtonForArticlePage(true, false, "", Id);
        }
    }

    /// <summary>
    /// Gets the list of widgets for the specified ID.
    /// </summary>
    /// <param name="id">The ID of the widgets.</param>
    /// <returns>A task representing the asynchronous operation. The task result contains a list of widgets.</returns>
    private async Task<List<Widget>> GetWidgets(string id)
    {
        return await contentRepository.GetWidgetsList(id);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The carousel is created only once widgets have loaded, so configurations is already set
        // when the carousel first receives it.
        if (widgets.Count <= 0)
        {
            return;
        }

        builder.OpenComponent<BlazorSlickCarousel>(0);
        builder.AddComponentParameter(1, "Configurations", configurations);
        builder.AddComponentParameter(2, "BlazorSlickCarouselContent", (RenderFragment)(content =>
        {
            content.OpenComponent<WidgetContainer>(3);
            // The cast makes the parameter value a nullable Guid rather than a plain Guid.
            content.AddComponentParameter(4, "PublicationId", (Guid?)publicationId);
            content.AddComponentParameter(5, "Widgets", widgets);
            content.CloseComponent();
        }));
        builder.AddComponentParameter(6, "BlazorSlickCarouselLoading", (RenderFragment)(loading =>
        {
            loading.OpenElement(7, "div");
            loading.AddAttribute(8, "class", "onboarding-container");

            loading.OpenElement(9, "div");
            loading.AddAttribute(10, "class", "onboarding-image");
            // AddSkeleton uses sequence, sequence+1 and sequence+2, so the call at 11 takes 11 to
            // 13 and the next div starts at 15. The later calls keep the same spacing.
            AddSkeleton(loading, 11, SkeletonType.Circle);
            loading.CloseElement();

            loading.OpenElement(15, "div");
            loading.AddAttribute(16, "class", "onboarding-header");
            AddSkeleton(loading, 17, SkeletonType.Text);
            loading.CloseElement();

            loading.OpenElement(21, "div");
            loading.AddAttribute(22, "class", "onboarding-content");
            AddSkeleton(loading, 23, SkeletonType.Rectangle);
            loading.CloseElement();

            loading.OpenElement(27, "div");
            loading.AddAttribute(28, "class", "onboarding-controls");
            AddSkeleton(loading, 29, SkeletonType.Circle);
            AddSkeleton(loading, 33, SkeletonType.Circle);
            AddSkeleton(loading, 37, SkeletonType.Circle);
            AddSkeleton(loading, 41, SkeletonType.Circle);
            loading.CloseElement();

            loading.CloseElement();
        }));
        // After render, Blazor stores the carousel instance in theCarousel.
        builder.AddComponentReferenceCapture(48, value => theCarousel = (BlazorSlickCarousel)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// Adds a MudSkeleton of the given shape with a wave animation, using three consecutive
    /// sequence numbers starting at sequence.
    /// </summary>
    private static void AddSkeleton(RenderTreeBuilder builder, int sequence, SkeletonType skeletonType)
    {
        builder.OpenComponent<MudSkeleton>(sequence);
        builder.AddComponentParameter(sequence + 1, "SkeletonType", skeletonType);
        builder.AddComponentParameter(sequence + 2, "Animation", Animation.Wave);
        builder.CloseComponent();
    }
}
