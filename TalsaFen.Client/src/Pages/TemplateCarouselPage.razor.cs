namespace TalsaFen.Client.Pages
{
    using Blazored.LocalStorage;

    using CommunityToolkit.Mvvm.Messaging;

    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.JSInterop;

    using MudBlazor;

    using TalsaFen.Client.Pages.Components;
    using TalsaFen.Core.Models.Account;
    using TalsaFen.Core.Models.AppStructure;
    using TalsaFen.Core.Models.Database;
    using TalsaFen.Core.Services;
    using TalsaFen.Core.Services.Interfaces;
    using TalsaFen.Core.States;

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading.Tasks;

    using WMBlazorSlickCarousel.WMBSC;

    /// <summary>
    /// Represents the compnent responsible of providing home contents in an central carousel element.
    /// </summary>
    public partial class TemplateCarouselPage : ComponentBase, IDisposable
    {
        /// <summary>
        /// Gets or sets the widgetContainers.
        /// </summary>
        private List<WidgetContainer> widgetContainers = new();

        /// <summary>
        /// Gets or sets the Widgets.
        /// </summary>
        private List<Widget> widgets = new();

        /// <summary>
        /// Gets or Sets Selected Topics List.
        /// </summary>
        public ObservableCollection<Topic> selectedTopics { get; set; } = new ObservableCollection<Topic>();

        /// <summary>
        /// Gets or sets the Template Data.
        /// </summary>
        public ObservableCollection<ContentTemplate> templateData { get; set; } = new();

        /// <summary>
        /// Represents the navigation manager instance.
        /// </summary>
        [Inject] private NavigationManager navigationManager { get; set; } = null!;

        /// <summary>
        /// Represents the global state instance.
        /// </summary>
        [Inject] private GlobalModel _global { get; set; }

        /// <summary>
        /// Gets or sets the helper.
        /// </summary>
        [Inject] private IHelper _helper { get; set; }

        /// <summary>
        /// Gets or sets the app configuration.
        /// </summary>
        [Inject] private IAppConfig _appConfig { get; set; }

        /// <summary>
        /// Gets or sets the js runtime.
        /// </summary>
        [Inject] private IJSRuntime _jsRuntime { get; set; }

        /// <summary>
        /// Gets or sets the content repository.
        /// </summary>
        [Inject] private IContentRepository _contentRepository { get; set; }

        /// <summary>
        /// Gets or sets the content service.
        /// </summary>
        [Inject] private IContentService _contentService { get; set; }

        /// <summary>
        /// Gets or sets the content repository.
        /// </summary>
        [Inject]
        private IContentRepository contentRepository { get; set; } = null!;

        /// <summary>
        /// Represents a local storage service.
        /// </summary>
        [Inject] private ILocalStorageService localStorage { get; set; } = null!;

        /// <summary>
        /// Gets or sets the js runtime.
        /// </summary>
        [Inject]
        private IJSRuntime JSRuntime { get; set; } = null!;

        /// <summary>
        /// Gets or sets the theCarousel Instance.
        /// </summary>
        public BlazorSlickCarousel theCarousel;

        /// <summary>
        /// Represents the configuration instance.
        /// </summary>
        [Inject] private Microsoft.Extensions.Configuration.IConfiguration Configuration { get; set; } = null!;

        /// <summary>
        /// Setting for the carousel.
        /// </summary>
        public WMBSCInitialSettings configurations;

        /// <summary>
        /// Gets or sets the publication Id to display its related widgets.
        /// </summary>
        [Parameter] public Guid? PublicationId { get; set; } = null;

        /// <summary>
        /// Executes after the component first rendered.
        /// </summary>
        /// <param name="firstRender">Determine whether the component first rendered.</param>
        /// <returns>Return task indicates the operation.</returns>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Setup runs once. The markup shows nothing while widgets is empty, so the carousel is
            // first rendered only after configurations below has been set and widgets has been
            // loaded.
            if (firstRender)
            {
                bool isArabicLanguage = false;
                
                    isArabicLanguage =_appConfig.IsItArabicLanguage;
                configurations = new WMBSCInitialSettings() { arrows = true, dots = false, slidesToShow = 1, slidesToScroll = 1, infinite = false };
                // Shows one slide at a time with no wrap-around. rtl mirrors the swipe direction
                // when the app language is Arabic.
                configurations = new WMBSCInitialSettings() { 
                    arrows = false, 
                    dots = false, 
                    slidesToShow = 1, 
                    slidesToScroll = 1, 
                    infinite = false,
                    rtl= isArabicLanguage
                };
                await _helper.SetGlobalStyle();

                // Update Design
                _contentService.UpdateHeader("app-home-screen", "", "", "", "");

                // Get Selected Topics List
                await GetSelectedTopicsAsync();

                // Get Templates Contents
                templateData = await LoadTemplatesAsync();

                _global.CurrentUri = null;
                // Blazor does not re-render after OnAfterRenderAsync on its own, so this explicit
                // render is what first shows the loaded carousel.
                await InvokeAsync(StateHasChanged);

                // Show Page Header
                await _jsRuntime.InvokeVoidAsync("showHeaderIfMissing");

                // Removing before adding keeps exactly one subscription even if this block ever
                // runs again.
                _contentService.RefreshHomePageAfterUpdateContent -= RefreshContent;
                _contentService.RefreshHomePageAfterUpdateContent += RefreshContent;

                _contentService.RefreshHomePageAfterPublicationChange -= RefreshPublicationContent;
                _contentService.RefreshHomePageAfterPublicationChange += RefreshPublicationContent;

                // Only the "RefreshHomeContent" string acts. Other strings sent on the default
                // messenger are ignored here.
                WeakReferenceMessenger.Default.Register<string>(this, async (recipient, message) =>
                {
                    if (message == "RefreshHomeContent")
                    {
                        // Emptying widgets removes the whole carousel section from the markup, so
                        // it is rebuilt from scratch once the reload finishes.
                        widgets = new List<Widget>();
                        await InvokeAsync(StateHasChanged);
                        templateData = await LoadTemplatesAsync();
                        await InvokeAsync(StateHasChanged);
                    }
                });
            }
        }
        public async void RefreshContent(bool forcrLoad)
        {
        }
        /// <summary>
        /// A null argument returns the page to the stored publication. Any other value must be GUID
        /// text, because Guid.Parse throws on anything else.
        /// </summary>
        public async void RefreshPublicationContent(string publicationId)
        {
            if (publicationId == null)
            {
                PublicationId = null;
            }
            else
            {
                PublicationId = Guid.Parse(publicationId);
            }
            // Clearing first tears down the old carousel so the new publication's slides are not
            // merged into it.
            widgets = new List<Widget>();
            await InvokeAsync(StateHasChanged);
            _contentService.UpdateHeader("app-home-screen", "", "", "", "");
            // Get Templates Contents
            templateData = await LoadTemplatesAsync();
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// This method fill Template Info.
        /// </summary>
        /// <returns>Returns Fill Task.</returns>
        private async Task<ObservableCollection<ContentTemplate>> LoadTemplatesAsync()
        {
            // Order is the home template first, then one template per followed folder, in
            // selected-topic order.
            var content = new ObservableCollection<ContentTemplate>();

            // On any failure, the templates built so far are returned, possibly none.
            try
            {
                // Build Home Template First
                if (await localStorage.ContainKeyAsync("AppSettings"))
                {
                    // Without the AppSettings key, no home template is built, but folder templates
                    // still are.
                    var appSettings = await localStorage.GetItemAsync<AppSettingsModel>("AppSettings");

                    // If the settings hold no publication, nothing is shown at all, not even
                    // folders.
                    if (appSettings?.PublicationId != null)
                    {
                        // With no PublicationId, the flat carousel lists every widget; otherwise
                        // it lists only that publication's widgets.
                        if(PublicationId is null)
                        {
                            widgets = await this.contentRepository.GetAllWidgetsList();
                        }
                        else
                        {
                            string stringGuid = PublicationId.ToString().ToLower();
                            widgets = await GetWidgets(string.IsNullOrEmpty(PublicationId.ToString()) ? appSettings.PublicationId : stringGuid);
                        }
                        // A null Guid? gives "" from ToString, so the IsNullOrEmpty checks fall
                        // back to the stored publication. Home is the only template marked
                        // selected.
                        ContentTemplate home = new ContentTemplate()
                        {
                            ParentId = string.IsNullOrEmpty(PublicationId.ToString()) ? appSettings.PublicationId : PublicationId.ToString(),
                            Name = Constants.Home,
                            Widgets = await GetWidgets(string.IsNullOrEmpty(PublicationId.ToString()) ? appSettings.PublicationId : PublicationId.ToString()),
                            IsSelected = true
                        };

                        // Add Widget Container
                        content.Add(home);
                    }
                    else
                    {
                        return new ObservableCollection<ContentTemplate>();
                    }
                }

                // Add Topics Templates
                var folders = await InstantiateContentFoldersTopicBasedAsync();

                // Folders whose widget list is empty get no template, so no empty tab is ever
                // created.
                if (folders != null && folders.Count() > 0)
                {
                    foreach (var folder in folders)
                    {
                        // This local hides the widgets field, so folder widgets never replace the
                        // list the flat carousel shows.
                        var widgets = await GetWidgets(folder.Id);

                        if (widgets != null && widgets.Count() > 0)
                        {
                            ContentTemplate template = new()
                            {
                                ParentId = folder.Id,
                                Name = folder.Name,
                                Widgets = widgets,
                                IsSelected = false
                            };

                            // Add Widget Container
                            content.Add(template);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return content;
        }

        /// <summary>
        /// This method instantiate folders panels based on selected topics.
        /// </summary>
        /// <returns>Returns all selected topics based folders.</returns>
        private async Task<List<Folder>> InstantiateContentFoldersTopicBasedAsync()
        {
            // Get Topics Collections
            var topics = await this.contentRepository.GetAllSelectedTagTopicsAsync();

            // Get Folders Collection
            var databaseFolders = await this.contentRepository.GetFoldersList();

            // Hold Found Folders
            List<Folder> requestedFolders = new List<Folder>();

            // Loop All Selected Topics
            foreach (var topic in topics)
            {
                // Get Folder Based on Topic -->N:1<-- Folder
                var requestedFolder = databaseFolders.FirstOrDefault(x => x.Id == topic.EntityId);

                // Topics whose EntityId matches no folder are dropped. Two topics with the same
                // EntityId add that folder twice.
                if (requestedFolder != null)
                {
                    requestedFolders.Add(requestedFolder);
                }
            }

            // The result follows the order the repository returns topics in, not folder order.
            return requestedFolders;
        }

        /// <summary>
        /// This method get all selected topics.
        /// </summary>
        /// <returns>Returns all selected topics.</returns>
        private async Task GetSelectedTopicsAsync()
        {
            // Get Topics Collections
            var topics = await this.contentRepository.GetAllSelectedTagTopicsAsync();

            try
            {
                // Entries are copied into new Topic objects holding only these five fields. A
                // failure part way leaves a partial list.
                selectedTopics.Clear();

                foreach (Topic topic in topics)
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
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// This method get all widgets.
        /// </summary>
        /// <param name="id">Represents the id of the folder.</param>
        /// <returns>Returns the parent widgets.</returns>
        private async Task<List<Widget>> GetWidgets(string id)
        {
            // Get All Widgets
            return await this.contentRepository.GetWidgetsList(id);
        }

        /// <summary>
        /// Gets or sets the refresh view state.
        /// </summary>
        [Inject] private RefreshViewState RefreshViewState { get; set; } = null!;

        /// <summary>
        /// This method enable drag to refresh functionality.
        /// </summary>
        /// <returns>Returns a completing task.</returns>
        private async Task EnableDragToRefresh()
        {
            // Enable Refresh View
            RefreshViewState.SetIsEnabled(true);

            // Setup Pull To Refresh Mech.
            RefreshViewState.PropertyChanged -= OnPropertyChanged;
            // Touch start fires on every touch, so removing before adding keeps a single handler.
            RefreshViewState.PropertyChanged += OnPropertyChanged;

            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Disable the vertical drag to refresh functionality handled by application.
        /// </summary>
        /// <returns>Returns a completing tasks.</returns>
        private async Task DisableDragToRefresh()
        {
            // Disable Refresh View
            RefreshViewState.SetIsEnabled(false);

            // Unregister From Property Changes
            RefreshViewState.PropertyChanged -= OnPropertyChanged;

            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// This method handle on vertical refresh request.
        /// </summary>
        /// <param name="sender">Represents the sender object.</param>
        /// <param name="e">Represents the arguments changes.</param>
        /// <returns>Returns a completing task.</returns>
        private async void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the switch to refreshing acts. The SetIsRefreshing(false) call below raises
            // another change that this check ignores.
            if ((e.PropertyName == "IsRefreshing") && (RefreshViewState.IsRefreshing == true))
            {
                if (await localStorage.ContainKeyAsync("AppSettings"))
                {
                    AppSettingsModel appSettings = await localStorage.GetItemAsync<AppSettingsModel>("AppSettings");

                    // Pull-to-refresh reloads only the flat widgets list; the tab templates stay
                    // as they are.
                    widgets = PublicationId is null ? await this.contentRepository.GetAllWidgetsList() : await GetWidgets(string.IsNullOrEmpty(PublicationId.ToString()) ? appSettings.PublicationId : PublicationId.ToString().ToLower());
                }
                
                // Stop Refresh Action
                RefreshViewState.SetIsRefreshing(false);

                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// This method executes when the touch strat event fires.
        /// </summary>
        /// <param name="e">Represents the event argument.</param>
        private async Task OnTouchStart(TouchEventArgs e)
        {
            // Get Top Of Page Information
            if (await this.JSRuntime.InvokeAsync<bool>("isTopOfPage"))
            {
                // Enable top drag to refresh
                await EnableDragToRefresh();
            }
            else
            {
                // Pull-to-refresh is allowed only when the touch starts at the top of the page.
                await DisableDragToRefresh();
            }
        }

        /// <summary>
        /// This method executes when a component uses the @implements directive to model the IDisposable interface.
        /// </summary>
        public void Dispose()
        {
            // Disable Refresh View
            RefreshViewState.SetIsEnabled(false);

            // Unregister From Property Changes
            RefreshViewState.PropertyChanged -= OnPropertyChanged;
            // Removing these handlers stops the content service from calling into a disposed page.
            _contentService.RefreshHomePageAfterUpdateContent -= RefreshContent;
            _contentService.RefreshHomePageAfterPublicationChange -= RefreshPublicationContent;
            // Unregister From WeakReferenceMessenger
            WeakReferenceMessenger.Default.Unregister<string>(this);
        }
    }
}
