/*
 * Home page that shows content templates as carousel slides. The first slide is Home, holding the
 * widgets of the chosen publication or of the publication stored in settings; after it comes one
 * slide per folder that matches a selected topic and has widgets. On first render the page sets
 * the carousel options, shows a one-time permission alert flagged in local storage, loads topics
 * and templates, and subscribes to publication changes, which rebuild the slides through
 * RefreshContent. A touch at the top of the page turns on pull-to-refresh, which reloads the
 * widget list. Dispose detaches both handlers and resets the menu and header flags.
 */
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using TalsaFen.Core.Models.Account;
using TalsaFen.Core.Models.AppStructure;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.RefreshServices.Interfaces;
using TalsaFen.Core.Services;
using TalsaFen.Core.Services.Interfaces;
using TalsaFen.Core.States;
using System.Collections.ObjectModel;
using WMBlazorSlickCarousel.WMBSC;
using TalsaFen.Client.Pages.Components;

namespace TalsaFen.Client.Pages
{
    public partial class WebTemplateCarouselPage
    {
        [Inject]
        private IContentRepository contentRepository { get; set; }

        [Inject]
        private ILocalStorageService localStorage { get; set; }

        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        [Inject]
        private IConfiguration Configuration { get; set; }
        [Parameter]
        public Guid? PublicationId { get; set; }

        private List<WidgetContainer> widgetContainers = new List<WidgetContainer>();
        /// <summary>
        /// Widget list for the current view: every widget when no publication is chosen, otherwise
        /// that publication's widgets. RefreshContent empties it, and pull-to-refresh reloads it.
        /// </summary>
        private List<Widget> widgets = new List<Widget>();
        public BlazorSlickCarousel? theCarousel;
        public ObservableCollection<Topic> selectedTopics { get; set; } = new ObservableCollection<Topic>();
        /// <summary>
        /// Slides bound by the carousel; LoadTemplatesAsync builds a new collection that replaces
        /// this one whole instead of changing it in place.
        /// </summary>
        public ObservableCollection<ContentTemplate> templateData { get; set; } = new ObservableCollection<ContentTemplate>();
        public WMBSCInitialSettings? configurations;
        /// <summary>
        /// Set to true only while RefreshContent is emptying and rebuilding the slides.
        /// </summary>
        private bool rerenderWidgets = false;
        /// <summary>
        /// All setup runs on the first render only, so later renders do not reload data or
        /// subscribe again.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                bool isRTL = false;
                isRTL = _appConfig.IsItArabicLanguage;
                configurations = new WMBSCInitialSettings
                {
                    arrows = true,
                    dots = false,
                    slidesToShow = 1,
                    slidesToScroll = 1,
                    infinite = false,
                };
                // The settings kept are these: no arrows or dots, one slide shown and scrolled at
                // a time, no wrap-around, and a direction that follows the Arabic-language flag
                // read above.
                configurations = new WMBSCInitialSettings
                {
                    arrows = false,
                    dots = false,
                    slidesToShow = 1,
                    slidesToScroll = 1,
                    infinite = false,
                    rtl = isRTL
                };

                // The flag is reset to false and then removed, so the no-permission alert appears
                // on a single visit to this page.
                bool shouldShowPermissionAlert = await _localStorage.GetItemAsync<bool>("ShowPermissionAlertOnHome");
                showPermissionAlert = shouldShowPermissionAlert;
                if (showPermissionAlert)
                {
                    await _localStorage.SetItemAsync("ShowPermissionAlertOnHome", false);
                    errorMessage = Constants.NoPermissionMessage;
                    errorTitle = Constants.NoPermissionTitle;
                    _localStorage.RemoveItemAsync("ShowPermissionAlertOnHome");
                }

                await _helper.SetGlobalStyle();
                _contentService.UpdateHeader("app-home-screen", "", "", "", "");
                // Topics are loaded before the templates; the folder slides are then matched
                // against the selected topics read again from the repository.
                await GetSelectedTopicsAsync();
                templateData = await LoadTemplatesAsync();
                _global.CurrentUri = null;

                // InvokeAsync runs the re-render on the component's dispatcher after the awaited
                // loads above.
                await InvokeAsync(StateHasChanged);
                await _jsRuntime.InvokeVoidAsync("showHeaderIfMissing");

                // Detaching before attaching keeps exactly one subscription even if this block
                // ever runs again on the same instance.
                _contentService.RefreshHomePageAfterPublicationChange -= RefreshContent;
                _contentService.RefreshHomePageAfterPublicationChange += RefreshContent;

                // The burger and publication-option requests are sent with true here and with
                // false in Dispose.
                _refreshFlyoutMenuService.CallRefreshBurgerRequested(true);
                _refreshWebHeaderService.CallRequestRefresh(false);
                _refreshWebHeaderService.CallRefreshThumbNavRequested(true);
                _refreshWebHeaderService.CallRefreshAllPublocationOptionRequested(true);
            }

        }

        /// <summary>
        /// Handler for publication changes. A null id clears the selection, so LoadTemplatesAsync
        /// falls back to the publication in stored settings. Guid.Parse throws a FormatException
        /// for a string that is not a GUID.
        /// </summary>
        public async void RefreshContent(string publicationId)
        {
            rerenderWidgets = true;
            if (publicationId == null)
            {
                this.PublicationId = null;
            }
            else
            {
                this.PublicationId = Guid.Parse(publicationId);
            }

            // Trigger carousel reload
            widgets = new List<Widget>();
            // Rendering once with the widgets emptied before reloading lets the carousel drop its
            // old slides before the new templates arrive.
            await InvokeAsync(StateHasChanged);

            templateData = await LoadTemplatesAsync();

            //Firstly set Mudbar icon menu after Site change
            _refreshWebHeaderService.CallRequestRefresh(false);
            await InvokeAsync(StateHasChanged);
            rerenderWidgets = false;
        }

        /// <summary>
        /// Builds the slide list. If no "AppSettings" key exists, the Home slide is skipped and
        /// only folder slides are built. If the stored settings have no PublicationId, an empty
        /// list is returned and folder slides are skipped too. Any exception stops the build, and
        /// the templates added before it are still returned.
        /// </summary>
        private async Task<ObservableCollection<ContentTemplate>> LoadTemplatesAsync()
        {
            ObservableCollection<ContentTemplate> output = new ObservableCollection<ContentTemplate>();

            try
            {
                var contains = await localStorage.ContainKeyAsync("AppSettings");

                if (contains)
                {
                    var appSettings = await localStorage.GetItemAsync<AppSettingsModel?>("AppSettings");
                    if (appSettings?.PublicationId == null)
                    {
                        return new ObservableCollection<ContentTemplate>();
                    }

                    ContentTemplate homeTemplate;
                    if(this.PublicationId == null)
                    {
                        //If the publication id is not selected yet then we show all the widgets in the app
                        widgets = await contentRepository.GetAllWidgetsList();
                    } 
                    else
                    {
                        //otherwise show the widgets of the selected publication, falling back to the default one
                        string lowerCasePublicationId = this.PublicationId.ToString().ToLower();
                        // PublicationId is set in this branch, so its lowercase string form is the
                        // id used here.
                        widgets = await GetWidgets(this.PublicationId.ToString() is null or "" ? appSettings.PublicationId : lowerCasePublicationId);
                    }
                    homeTemplate = new ContentTemplate
                    {
                        ParentId = this.PublicationId.ToString() is null or "" ? appSettings.PublicationId : this.PublicationId.ToString(),
                        Name = Constants.Home,
                        Widgets = await GetWidgets(this.PublicationId.ToString() is null or "" ? appSettings.PublicationId : this.PublicationId.ToString()),
                        IsSelected = true,
                    };
                    output.Add(homeTemplate);
                }

                var folders = await InstantiateContentFoldersTopicBasedAsync();
                if (folders != null && folders.Count() > 0)
                {
                    foreach (var folder in folders)
                    {
                        // This local list shadows the widgets field, so folder lookups leave the
                        // field unchanged.
                        var widgets = await GetWidgets(folder.Id);

                        // Folders with no widgets get no slide, so the carousel never shows an
                        // empty page.
                        if (widgets == null || widgets.Count() == 0)
                        {
                            continue;
                        }

                        var template = new ContentTemplate
                        {
                            ParentId = folder.Id,
                            Name = folder.Name,
                            Widgets = widgets,
                            IsSelected = false,
                        };

                        output.Add(template);
                    }
                }
            }
            catch (Exception ex) { }

            return output;
        }

        /// <summary>
        /// Keeps topic order and matches folders by topic EntityId. For example, topics with
        /// EntityIds A and B, and folders A and C, give [A]. Two topics with the same EntityId add
        /// that folder twice.
        /// </summary>
        private async Task<List<Folder>> InstantiateContentFoldersTopicBasedAsync()
        {
            var topics = await _contentRepository.GetAllSelectedTagTopicsAsync();
            var folders = await _contentRepository.GetFoldersList();

            List<Folder> selectTopicFolders = new List<Folder>();
            foreach (var topic in topics)
            {
                var to_add = folders.FirstOrDefault(x => x.Id == topic.EntityId);
                if (to_add != null)
                {
                    selectTopicFolders.Add(to_add);
                }
            }

            return selectTopicFolders;
        }

        /// <summary>
        /// The repository call sits outside the try, so its exceptions reach the caller, while
        /// failures during the copy are caught. The collection is cleared first so repeated calls
        /// do not pile up topics.
        /// </summary>
        private async Task GetSelectedTopicsAsync()
        {
            var topics = await _contentRepository.GetAllSelectedTagTopicsAsync();

            try
            {
                selectedTopics.Clear();

                foreach (Topic topic in topics)
                {
                    selectedTopics.Add(new Topic()
                    {
                        Id = topic.Id,
                        EntityId = topic.EntityId,
                        UserId = topic.UserId,
                        Name = topic.Name,
                        Order = topic.Order
                    });
                }
            }
            catch (Exception ex) { }
        }

        // Get widgets for a specific publication or folder
        private async Task<List<Widget>> GetWidgets(string id)
        {
            return await contentRepository.GetWidgetsList(id);
        }

        #region DRAG TO REFRESH
        [Inject]
        private RefreshViewState RefreshViewState { get; set; }
        /// <summary>
        /// Detaching before attaching keeps a single handler even when every touch at the top of
        /// the page calls this again.
        /// </summary>
        private async Task EnableDragToRefresh()
        {
            RefreshViewState.SetIsEnabled(true);
            RefreshViewState.PropertyChanged -= OnPropertyChanged;
            RefreshViewState.PropertyChanged += OnPropertyChanged;
            await InvokeAsync(StateHasChanged);
        }

        private async Task DisableDragToRefresh()
        {
            RefreshViewState.SetIsEnabled(false);
            RefreshViewState.PropertyChanged -= OnPropertyChanged;
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Only a change to IsRefreshing that leaves it true starts a reload. Only the widgets
        /// field is reloaded, not the template slides.
        /// </summary>
        private async void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsRefreshing" && RefreshViewState.IsRefreshing)
            {
                var contains = await localStorage.ContainKeyAsync("AppSettings");

                if (contains)
                {
                    var appSettings = await localStorage.GetItemAsync<AppSettingsModel?>("AppSettings");
                    //update the widgets list to reload the widgets 
                    widgets = await GetWidgets(this.PublicationId.ToString() is null or "" ? appSettings.PublicationId : this.PublicationId.ToString());
                }

                // Clearing the flag ends the refresh state once the reload is done, whether or not
                // settings were found.
                RefreshViewState.SetIsRefreshing(false); // Set IsRefreshing back to false after refreshing completes
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Asks the script whether the page is scrolled to the top; pull-to-refresh stays enabled
        /// only there, so scrolling further down does not trigger it.
        /// </summary>
        private async Task OnTouchStart(TouchEventArgs e)
        {
            var result = await JSRuntime.InvokeAsync<bool>("isTopOfPage");

            if (result)
            {
                await EnableDragToRefresh();
            }
            else
            {
                await DisableDragToRefresh();
            }
        }
        #endregion

        /// <summary>
        /// Disables pull-to-refresh and detaches the two handlers this page attached, so neither
        /// runs after the page is gone.
        /// </summary>
        public void Dispose()
        {
            RefreshViewState.SetIsEnabled(false);
            RefreshViewState.PropertyChanged -= OnPropertyChanged; ;
            _contentService.RefreshHomePageAfterPublicationChange -= RefreshContent;
            _refreshFlyoutMenuService.CallRefreshBurgerRequested(false);
            _refreshWebHeaderService.CallRefreshAllPublocationOptionRequested(false);
        }

        #region permission message alert
        private bool showPermissionAlert = false;
        private async Task ClosePopupEventTriggered()
        {
            // Hides the permission alert that the first render showed from the local-storage flag.
            showPermissionAlert = false;
        }
        public string errorMessage = "";
        public string errorTitle = "";
        #endregion
    }
}
