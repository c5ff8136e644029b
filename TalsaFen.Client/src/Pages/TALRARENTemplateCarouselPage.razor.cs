/*
 * Renders a home screen of widget carousels and keeps it in step with the selected publication,
 * topic folders and pull-to-refresh gestures. Nothing is shown until the widgets field holds at
 * least one widget. After the first render the page builds the carousel settings, loads topics and
 * templates, re-renders, and subscribes to content-service events and a messenger string message.
 * Each reload path empties the widgets field first and then refills it, so the view blanks and
 * redraws. Touches at the top of the page switch the shared RefreshViewState on, and a refresh
 * request reloads only the widgets field.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using TalsaFen.Client.Pages.Components;
using TalsaFen.Core.Models.Account;
using TalsaFen.Core.Models.AppStructure;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.Services;
using TalsaFen.Core.States;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using TalsaFen.Core.Services.Interfaces;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using MudBlazor;
using Microsoft.JSInterop;
using Microsoft.Maui.Graphics;
using Blazored.LocalStorage;

using HtmlAgilityPack;
using System.ComponentModel;
using WMBlazorSlickCarousel.WMBSC;
using Microsoft.Extensions.Configuration;

namespace TalsaFen.Client.Pages
{
    /// <summary>
    /// Builds its markup in code through BuildRenderTree rather than from Razor markup, and unhooks
    /// every event and messenger subscription in Dispose.
    /// </summary>
    public class TALRARENTemplateCarouselPage : ComponentBase, IDisposable
    {
        /// <summary>
        /// Set by the reference capture in RenderCarousel; in tabbed mode each tab's carousel
        /// writes to it, so it holds whichever carousel was captured last.
        /// </summary>
        public BlazorSlickCarousel theCarousel;

        [Inject] NavigationManager navigationManager { get; set; }
        [Inject] private GlobalModel _global { get; set; }
        [Inject] private IHelper _helper { get; set; }
        [Inject] private IAppConfig _appConfig { get; set; }
        [Inject] private IJSRuntime _jsRuntime { get; set; }
        [Inject] private IContentRepository _contentRepository { get; set; }
        [Inject] private IContentService _contentService { get; set; }
        [Inject] private IContentRepository contentRepository { get; set; }
        [Inject] private ILocalStorageService localStorage { get; set; }
        [Inject] private IJSRuntime JSRuntime { get; set; }
        [Inject] private IConfiguration Configuration { get; set; }
        /// <summary>
        /// Holds the flat widget list for the untabbed carousel. A non-empty list is also the gate
        /// for rendering the page at all, including tabbed mode.
        /// </summary>
        List<WidgetContainer> widgetContainers = new List<WidgetContainer>();
        List<Widget> widgets = new List<Widget>();
        public ObservableCollection<Topic> selectedTopics { get; set; } = new ObservableCollection<Topic>();
        /// <summary>
        /// Holds one template per tab: the Home template first when stored app settings exist, then
        /// one per topic folder that has widgets.
        /// </summary>
        public ObservableCollection<ContentTemplate> templateData { get; set; } = new ObservableCollection<ContentTemplate>();
        [Parameter] public Guid? PublicationId { get; set; }
        /// <summary>
        /// Stays null until the first OnAfterRenderAsync. That is harmless because widgets is still
        /// empty then and no carousel is rendered.
        /// </summary>
        public WMBSCInitialSettings configurations;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Clearing widgets to an empty list, as every reload does, removes the whole section,
            // touch handler included, until data returns.
            if (widgets.Count > 0)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "ontouchstart", EventCallback.Factory.Create<TouchEventArgs>(this, OnTouchStart));
                builder.AddAttribute(2, "class", "drag-section theme-bg-color");

                // Tabbed mode draws one MudTabPanel per entry in templateData, each with its own
                // carousel. Otherwise a single carousel shows the widgets field.
                if (_appConfig.IsTabbedHomePage)
                {
                    builder.OpenComponent<MudTabs>(3);
                    builder.AddComponentParameter(4, "Elevation", 2);
                    builder.AddComponentParameter(5, "Rounded", true);
                    builder.AddComponentParameter(6, "ApplyEffectsToContainer", true);
                    builder.AddComponentParameter(7, "Centered", true);
                    builder.AddAttribute(8, "ChildContent", (RenderFragment)(tabsBuilder =>
                    {
                        foreach (var item in templateData)
                        {
                            tabsBuilder.OpenComponent<MudTabPanel>(0);
                            tabsBuilder.AddComponentParameter(1, "Text", item.Name);
                            tabsBuilder.AddAttribute(2, "ChildContent", (RenderFragment)(panelBuilder =>
                            {
                                // Sequence 0 is safe here because the panel's child fragment has
                                // its own builder with fresh sequence numbering.
                                RenderCarousel(panelBuilder, 0, item.Widgets);
                            }));
                            tabsBuilder.CloseComponent();
                        }
                    }));
                    builder.CloseComponent();
                }
                else
                {
                    RenderCarousel(builder, 9, widgets);
                }

                builder.CloseElement();
            }
        }

        /// <summary>
        /// Wraps the carousel in a region so its inner sequence numbers start at 0 and cannot clash
        /// with the caller's numbers, whether it is called at 9 or at 0. All of the given widgets
        /// go into a single WidgetContainer inside the carousel, tagged with the current
        /// PublicationId.
        /// </summary>
        private void RenderCarousel(RenderTreeBuilder builder, int sequence, List<Widget> carouselWidgets)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<BlazorSlickCarousel>(0);
            builder.AddComponentParameter(1, "Configurations", configurations);
            builder.AddAttribute(2, "BlazorSlickCarouselContent", (RenderFragment)(contentBuilder =>
            {
                contentBuilder.OpenComponent<WidgetContainer>(0);
                contentBuilder.AddComponentParameter(1, "PublicationId", PublicationId);
                contentBuilder.AddComponentParameter(2, "Widgets", carouselWidgets);
                contentBuilder.CloseComponent();
            }));
            // The static method is converted to a RenderFragment, and the carousel shows it as its
            // loading content.
            builder.AddAttribute(3, "BlazorSlickCarouselLoading", (RenderFragment)RenderLoadingPlaceholder);
            builder.AddComponentReferenceCapture(4, value => theCarousel = (BlazorSlickCarousel)value);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Draws a skeleton layout of an image circle, a header line, a content block and four
        /// control dots. The single spaces between elements copy the whitespace a Razor template
        /// would emit.
        /// </summary>
        private static void RenderLoadingPlaceholder(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "onboarding-container");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "onboarding-image");
            AddSkeleton(builder, 4, SkeletonType.Circle);
            builder.CloseElement();
            builder.AddMarkupContent(5, " ");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "onboarding-header");
            AddSkeleton(builder, 8, SkeletonType.Text);
            builder.CloseElement();
            builder.AddMarkupContent(9, " ");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "onboarding-content");
            AddSkeleton(builder, 12, SkeletonType.Rectangle);
            builder.CloseElement();
            builder.AddMarkupContent(13, " ");

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "onboarding-controls");
            AddSkeleton(builder, 16, SkeletonType.Circle);
            builder.AddMarkupContent(17, " ");
            AddSkeleton(builder, 18, SkeletonType.Circle);
            builder.AddMarkupContent(19, " ");
            AddSkeleton(builder, 20, SkeletonType.Circle);
            builder.AddMarkupContent(21, " ");
            AddSkeleton(builder, 22, SkeletonType.Circle);
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Uses a region for the same reason as RenderCarousel, so one call shape works for
        /// sequences 4 through 22 in the placeholder.
        /// </summary>
        private static void AddSkeleton(RenderTreeBuilder builder, int sequence, SkeletonType skeletonType)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudSkeleton>(0);
            builder.AddComponentParameter(1, "SkeletonType", skeletonType);
            builder.AddComponentParameter(2, "Animation", MudBlazor.Animation.Wave);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// All setup runs once, after the first render, because it needs JS interop and async loads
        /// that cannot finish before the initial render.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                bool IsItArabic = false;

                IsItArabic = _appConfig.IsItArabicLanguage;

                configurations = new WMBSCInitialSettings
                {
                    arrows = true,
                    dots = false,
                    slidesToShow = 1,
                    slidesToScroll = 1,
                    infinite = false,


                };

                // This second assignment is the one that takes effect. It sets right-to-left
                // sliding when the app language is Arabic, one slide per view, no looping and no
                // arrows or dots.
                configurations = new WMBSCInitialSettings
                {
                    arrows = false,
                    dots = false,
                    slidesToShow = 1,
                    slidesToScroll = 1,
                    infinite = false,
                    rtl = IsItArabic

                };

                await _helper.SetGlobalStyle();
                _contentService.UpdateHeader("app-home-screen");

                await GetSelectedTopicsAsync();

                // LoadTemplatesAsync also fills the widgets field as a side effect, so after this
                // line both the tab data and the untabbed list are ready for the StateHasChanged
                // below.
                templateData = await LoadTemplatesAsync();

                _global.CurrentUri = null;

                await InvokeAsync(() => StateHasChanged());

                await _jsRuntime.InvokeVoidAsync("showHeaderIfMissing");

                // Removing before adding keeps a single handler attached even if this block runs
                // again for the same instance.
                _contentService.RefreshHomePageAfterUpdateContent -= RefreshContent;
                _contentService.RefreshHomePageAfterUpdateContent += RefreshContent;

                _contentService.RefreshHomePageAfterPublicationChange -= RefreshPublicationContent;
                _contentService.RefreshHomePageAfterPublicationChange += RefreshPublicationContent;

                // Registered per instance and removed in Dispose. The message "RefreshHomeContent"
                // blanks the view, re-renders, then reloads the templates and renders again; other
                // strings are ignored.
                WeakReferenceMessenger.Default.Register<string>(this, async (recipient, message) =>
                {
                    if (message == "RefreshHomeContent")
                    {
                        widgets = new List<Widget>();
                        await InvokeAsync(() => StateHasChanged());
                        templateData = await LoadTemplatesAsync();
                        await InvokeAsync(() => StateHasChanged());
                    }
                });
            }
        }

        public async void RefreshContent(bool forcrLoad)
        {

        }

        /// <summary>
        /// A null id clears the publication, so widgets come from the all-widgets list. Any other
        /// value must parse as a Guid, because new Guid throws on a malformed string. Emptying
        /// widgets and rendering before the reload hides stale carousels while new data loads.
        /// </summary>
        public async void RefreshPublicationContent(string publicationId)
        {

            if (publicationId == null)
            {
                PublicationId = null;
            }
            else
            {
                PublicationId = new Guid(publicationId);
            }

            widgets = new List<Widget>();

            await InvokeAsync(() => StateHasChanged());

            _contentService.UpdateHeader("app-home-screen");

            templateData = await LoadTemplatesAsync();
            await InvokeAsync(() => StateHasChanged());
        }

        /// <summary>
        /// Builds the tab list and refills the widgets field from the repository. With no stored
        /// "AppSettings" entry, the Home tab and the widgets refill are skipped but folder tabs are
        /// still built. An entry whose PublicationId is null returns an empty list at once, and no
        /// folder tabs are built. An exception at any point returns whatever was added to output
        /// before it.
        /// </summary>
        private async Task<ObservableCollection<ContentTemplate>> LoadTemplatesAsync()
        {
            var output = new ObservableCollection<ContentTemplate>();

            try
            {
                var localStorageAppSettings = await localStorage.ContainKeyAsync("AppSettings");

                if (localStorageAppSettings)
                {
                    var appSettings = await localStorage.GetItemAsync<AppSettingsModel>("AppSettings");

                    if (appSettings?.PublicationId == null)
                    {
                        return new ObservableCollection<ContentTemplate>();
                    }

                    if (PublicationId == null)
                    {
                        // AddRange appends rather than replaces, which relies on every caller
                        // having reset widgets to a new empty list, as the first render and both
                        // reload paths do.
                        widgets.AddRange((await contentRepository.GetAllWidgetsList()).OrderByDescending(x => x.Order));
                    }
                    else
                    {
                        widgets = (await GetWidgets(string.IsNullOrEmpty(PublicationId.ToString()) ? appSettings.PublicationId : PublicationId.ToString().ToLower())).OrderByDescending(x => x.Order).ToList();
                    }               

                    // With PublicationId null, Nullable<Guid>.ToString() gives an empty string, so
                    // ParentId and the Home widgets use the stored appSettings.PublicationId. With
                    // a Guid set, its string form is used. The Home tab is the only one created
                    // with IsSelected true.
                    var appData = new ContentTemplate()
                    {
                        ParentId = string.IsNullOrEmpty(PublicationId.ToString()) ? appSettings.PublicationId : PublicationId.ToString(),
                        Name = Constants.Home,
                        Widgets = await GetWidgets(string.IsNullOrEmpty(PublicationId.ToString()) ? appSettings.PublicationId : PublicationId.ToString()),
                        IsSelected = true
                    };

                    output.Add(appData);
                }

                var listOfFolders = await InstantiateContentFoldersTopicBasedAsync();

                if (listOfFolders != null && listOfFolders.Count() > 0)
                {
                    foreach (var folder in listOfFolders)
                    {
                        // This local name hides the widgets field, so folder results never touch
                        // the untabbed list.
                        var widgets = await GetWidgets(folder.Id);

                        // A folder with a null or empty widget list gets no tab.
                        if (widgets == null || widgets.Count() == 0)
                        {
                            continue;
                        }

                        var data = new ContentTemplate()
                        {
                            ParentId = folder.Id,
                            Name = folder.Name,
                            Widgets = widgets,
                            IsSelected = false
                        };

                        output.Add(data);
                    }
                }
            }
            catch (Exception ex)
            {

            }

            return output;
        }

        /// <summary>
        /// Keeps topic order and maps each selected topic to the folder whose Id equals the topic's
        /// EntityId. Topics with no matching folder are dropped. Two topics pointing at the same
        /// folder add that folder twice, which gives two tabs.
        /// </summary>
        private async Task<List<Folder>> InstantiateContentFoldersTopicBasedAsync()
        {
            var topics = await contentRepository.GetAllSelectedTagTopicsAsync();

            var foldersList = await contentRepository.GetFoldersList();

            var selectedFoldersList = new List<Folder>();

            foreach (var topic in topics)
            {
                var folder = foldersList.FirstOrDefault(x => x.Id == topic.EntityId);

                if (folder != null)
                {
                    selectedFoldersList.Add(folder);
                }
            }

            return selectedFoldersList;
        }

        /// <summary>
        /// Clears and refills selectedTopics with new Topic copies, so repeated calls do not pile
        /// up entries. Only the copy loop is inside the try; a failure while fetching the topics
        /// reaches the caller.
        /// </summary>
        private async Task GetSelectedTopicsAsync()
        {
            var topics = await contentRepository.GetAllSelectedTagTopicsAsync();

            try
            {
                selectedTopics.Clear();

                foreach (var topic in topics)
                {
                    selectedTopics.Add(new Topic
                    {
                        Id = topic.Id,
                        EntityId = topic.EntityId,
                        UserId = topic.UserId,
                        Name = topic.Name,
                        Order = topic.Order
                    });
                }
            }
            catch (Exception ex)
            {

            }
        }

        private async Task<List<Widget>> GetWidgets(string id)
        {
            return await contentRepository.GetWidgetsList(id);
        }

        [Inject]
        private RefreshViewState RefreshViewState { get; set; }
        /// <summary>
        /// Called on each touch at the top of the page. Unsubscribing before subscribing keeps one
        /// handler however many touches arrive.
        /// </summary>
        private async Task EnableDragToRefresh()
        {
            RefreshViewState.SetIsEnabled(true);

            RefreshViewState.PropertyChanged -= OnPropertyChanged;
            RefreshViewState.PropertyChanged += OnPropertyChanged;

            await InvokeAsync(() => StateHasChanged());
        }

        private async Task DisableDragToRefresh()
        {
            RefreshViewState.SetIsEnabled(false);

            RefreshViewState.PropertyChanged -= OnPropertyChanged;

            await InvokeAsync(() => StateHasChanged());
        }

        /// <summary>
        /// Acts only when IsRefreshing turns true, and reloads just the widgets field, not
        /// templateData, so tabbed views keep their tabs. IsRefreshing is reset to false even when
        /// no "AppSettings" entry exists, and a later notification with the value false does
        /// nothing.
        /// </summary>
        private async void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsRefreshing")
            {
                if (RefreshViewState.IsRefreshing)
                {
                    var localStorageAppSettings = await localStorage.ContainKeyAsync("AppSettings");

                    if (localStorageAppSettings)
                    {
                        var appSettings = await localStorage.GetItemAsync<AppSettingsModel>("AppSettings");
                        // With no PublicationId the full widget list is used; otherwise the
                        // lower-cased publication Guid selects the widgets. Either way they are
                        // ordered by Order, highest first.
                        widgets = (PublicationId == null ? await contentRepository.GetAllWidgetsList() : await GetWidgets(string.IsNullOrEmpty(PublicationId.ToString()) ? appSettings.PublicationId : PublicationId.ToString().ToLower())).OrderByDescending(x => x.Order).ToList();
                    }

                    RefreshViewState.SetIsRefreshing(false);

                    await InvokeAsync(() => StateHasChanged());
                }
            }
        }

        /// <summary>
        /// The JS function "isTopOfPage" decides the mode on every touch. Drag-to-refresh stays
        /// enabled only while a touch begins at the top, and touching lower down disables it and
        /// detaches the handler.
        /// </summary>
        private async Task OnTouchStart(TouchEventArgs e)
        {
            if (await JSRuntime.InvokeAsync<bool>("isTopOfPage"))
            {
                await EnableDragToRefresh();
            }
            else
            {
                await DisableDragToRefresh();
            }
        }

        /// <summary>
        /// Turns drag-to-refresh off and detaches every handler and messenger registration, so the
        /// shared services and the messenger stop calling into a disposed page.
        /// </summary>
        public void Dispose()
        {

            RefreshViewState.SetIsEnabled(false);
            RefreshViewState.PropertyChanged -= OnPropertyChanged;
            _contentService.RefreshHomePageAfterUpdateContent -= RefreshContent;
            _contentService.RefreshHomePageAfterPublicationChange -= RefreshPublicationContent;

            WeakReferenceMessenger.Default.Unregister<string>(this);

        }
    }
}
