/*
 * Renders one collapsible publication section of a flyout menu: a header that toggles the panel or
 * opens the publication's home page, and a list of issues or articles that can be opened and, for
 * content that isn't issue-based, downloaded. On initialization it reads theme and content type
 * from config, starts GetIssues to fill the list, and subscribes to DownloadDeleted. Within this
 * component only one download runs at a time. DownloadIssueClicked starts a download or queues its
 * id in downloadQue, then polls until CompleteDownload, raised through the content service, clears
 * the item's IsDownloading flag. CompleteDownload then starts the next queued id, while Refresh
 * copies progress from the refresh service. The markup is built by hand in BuildRenderTree.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using TalsaFen.Core.Models.AppStructure;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.Models.Enums;
using TalsaFen.Core.Models.Menu;
using TalsaFen.Core.RefreshServices.Interfaces;
using TalsaFen.Core.Services;
using TalsaFen.Core.Services.Interfaces;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TalsaFen.Client.Shared.Components
{
    /// <summary>
    /// Implements IDisposable so that Dispose can unsubscribe HandleChange from DownloadDeleted
    /// when the framework removes the component.
    /// </summary>
    public class FlyoutMenuBody : ComponentBase, IDisposable
    {

        [Inject]
        private IAptabaseAnalyticsService _aptabaseAnalyticsService { get; set; } = default!;

        [Inject]
        private GlobalModel _global { get; set; } = default!;

        [Inject]
        private IHelper _helper { get; set; } = default!;

        [Inject]
        private IAppConfig _appConfig { get; set; } = default!;

        [Inject]
        private IConfiguration _configuration { get; set; } = default!;

        [Inject]
        private Blazored.LocalStorage.ILocalStorageService localStorage { get; set; } = default!;

        [Inject]
        private IRefreshInstallProgressService _refreshService { get; set; } = default!;

        [Inject]
        private IRefreshFlyoutMenuService _refreshFlyoutMenuService { get; set; } = default!;

        [Inject]
        private IContentService _contentService { get; set; } = default!;

        [Inject]
        private NavigationManager _navigationManager { get; set; } = default!;

        [Inject]
        private IContentRepository _contentRepository { get; set; } = default!;

        /// <summary>
        /// Invoked after navigation from IssueClicked, with the parent id in mixed-stream mode and
        /// the clicked item's own id otherwise.
        /// </summary>
        [Parameter]
        public Action<string>? ChangeFlyoutMenuBody { get; set; }

        /// <summary>
        /// Used to load this section's master folders, to mark the global selected publication, to
        /// build the home route and to check permission.
        /// </summary>
        [Parameter]
        public string? PublicationId { get; set; }

        [Parameter]
        public string? Name { get; set; }

        [Parameter]
        public string? HexColor { get; set; }

        private bool isDarkTheme;
        private bool showDownloadOption;
        /// <summary>
        /// Set by GetIssues when articles were loaded; from then on IssueClicked routes with the
        /// item's ParentId and the download column is hidden.
        /// </summary>
        private bool isMixedStreamContent;
        /// <summary>
        /// The item whose progress bar Refresh updates; it is set each time a download actually
        /// starts.
        /// </summary>
        private FlyoutMenuModel? currentItem;
        /// <summary>
        /// Starts from config; GetIssues overrides it to IssueBased when it loads articles.
        /// </summary>
        public ContentTypes contentType;
        /// <summary>
        /// Starts true, so the panel is expanded on first render; OpenPanel flips it.
        /// </summary>
        private bool openPanel = true;
        /// <summary>
        /// Id of the single active download; CompleteDownload ignores completion events for any
        /// other id.
        /// </summary>
        private string downloadingItemId = string.Empty;

        private List<FlyoutMenuModel> _items = [];
        /// <summary>
        /// Assigning a new list raises PropertyChanged with "items", but changing flags on items
        /// already in the list does not.
        /// </summary>
        public List<FlyoutMenuModel> items
        {
            get => this._items;
            set
            {
                this._items = value;
                NotifyPropertyChanged("items");
            }
        }

        /// <summary>
        /// Ids waiting for the active download to finish, in click order; CompleteDownload starts
        /// the first one.
        /// </summary>
        private readonly List<string> downloadQue = [];

        /// <summary>
        /// GetIssues is async void and not awaited, so initialization finishes before the list
        /// loads; GetIssues calls StateHasChanged itself when it is done.
        /// </summary>
        protected async override Task OnInitializedAsync()
        {
            isDarkTheme = _appConfig.IsDarkTheme;
            contentType = _appConfig.GetContentType;
            // The download column is hidden only when the configured content type is IssueBased.
            showDownloadOption = !(ContentTypes.IssueBased == contentType);
            GetIssues();
            _contentService.DownloadDeleted += HandleChange;

            if (_global.SelectedPublicationId == PublicationId)
            {
                this.openPanel = true;
            }
        }

        /// <summary>
        /// Clears all three download flags on the item whose id the content service reports as
        /// deleted; ids not in this list are ignored, and no re-render is requested here.
        /// </summary>
        public async void HandleChange(string id)
        {
            var itemIndex = items.FindIndex(x => x.Id == id);

            if (itemIndex != -1)
            {
                items[itemIndex].IsDownloaded = false;
                items[itemIndex].IsDownloading = false;
                items[itemIndex].IsDownloadWaiting = false;
            }
        }

        private async void GetIssues()
        {
            // Issues come from this section's publication, while the merged publications come from
            // the app's configured publication id.
            var issues = await _contentRepository.GetAllMasterFoldersAsync(PublicationId!);

            var publications = await _contentRepository.GetMergedPublicationsAsync(_appConfig.PublicationId);

            // With no merged publications, the loop is skipped and the plain issue list below is
            // built.
            if (publications != null && publications.Count() > 0)
            {
                foreach (var issue in issues)
                {
                    // When PublicationId is set, the test looks up this section's own publication
                    // and gives the same answer for every issue. Otherwise each issue is matched
                    // through its ParentId. Example: PublicationId "7" and publication 7 has
                    // ContentType Articles, so the articles of every issue are added.
                    if (!string.IsNullOrEmpty(PublicationId.ToString()) ? publications.FirstOrDefault(x => x.PublicationId.ToString() == PublicationId.ToString())?.ContentType == (int)ContentTypes.Articles : publications.FirstOrDefault(x => x.PublicationId.ToString() == issue.ParentId)?.ContentType == (int)ContentTypes.Articles)
                    {


                        var articles = await _contentRepository.GetAllChildArticlesAsync(issue.Id);

                        // Each matching issue adds its articles after those of the issues before it.
                        items = [.. items, .. articles.OrderBy(x => x.Level).ThenBy(x => x.Order).DistinctBy(x => x.Id).Select(x => new FlyoutMenuModel
                        {
                            Id = x.Id,
                            ParentId = x.ParentId!,
                            Name = x.Name
                        })];
                        // These three settings hide downloads, make routing issue-based and select
                        // the mixed-stream branches in IssueClicked and below.
                        showDownloadOption = false;
                        contentType = ContentTypes.IssueBased;
                        isMixedStreamContent = true;
                    }
                }
            }

            // In mixed-stream mode the list holds only articles, so the issue list and the folder
            // availability checks are skipped.
            if (isMixedStreamContent)
            {
                await InvokeAsync(StateHasChanged);
                return;
            }
            // Sorting comes before DistinctBy, which keeps the first record per Id. Example: two
            // records with Id "a" at Level 2 and Level 1 leave only the Level 1 record.
            items = [.. issues.OrderBy(x => x.Level).ThenBy(x => x.Order).DistinctBy(x => x.Id).Select(x => new FlyoutMenuModel
            {
                Id = x.Id,
                Name = x.Name,
                IsDownloaded = x.IsDownloaded,
                IsDownloading = x.IsDownloading,
            })];

            // Each item's IsDownloaded is refreshed from the repository one at a time; if a check
            // throws, the value copied from the issue record stays.
            foreach (var item in items)
            {
                try
                {
                    var availableFolder = await _contentRepository.CheckFolderAvailableAsync(item.Id!);
                    item.IsDownloaded = availableFolder.IsDownloaded;
                }
                catch (Exception) { }
            }


            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Toggling also marks this publication as the globally selected one.
        /// </summary>
        private void OpenPanel()
        {
            _global.SelectedPublicationId = PublicationId;
            this.openPanel = !this.openPanel;
        }

        /// <summary>
        /// Global state and the header are updated before navigating; after that, a home-page
        /// refresh is requested for this publication and the flyout menu is asked to refresh.
        /// </summary>
        private async void GoToHomePage()
        {
            _global.SelectedPublicationId = PublicationId;
            _global.HeaderName = this.Name;
            _global.PreviousUri = "FlyoutSubMenu";
            _contentService.UpdateHeader("MenuPublication", "", "", "", this.Name);
            _navigationManager.NavigateTo($"/home/{PublicationId}", false);
            _contentService.CallRefreshHomePageAfterPublicationChange(PublicationId!);
            this._refreshFlyoutMenuService.CallRequestRefresh();
        }

        /// <summary>
        /// The offline check only runs without internet access, and it lets the click continue when
        /// the item is available offline.
        /// </summary>
        private async void IssueClicked(FlyoutMenuModel flyoutMenuModel)
        {
            if (Microsoft.Maui.Networking.Connectivity.NetworkAccess != Microsoft.Maui.Networking.NetworkAccess.Internet)
            {
                var isAvailableOffline = await _helper.CheckOfflineBehaviour(flyoutMenuModel.Id!);
                if (!isAvailableOffline)
                {
                    await Microsoft.Maui.Controls.Application.Current!.MainPage!.DisplayAlert("Offline", $"You appear to be offline, please connect to the internet to login", "Close");
                    return;
                }
            }

            // After validation this flag means "login still needed". Example: LoginRequire true
            // and validation false leads to the login route; LoginRequire false skips validation
            // entirely.
            bool authenticationRequired = _appConfig.LoginRequire;
            if (authenticationRequired)
            {
                var authenticationSuccessful = await ValidateAuthentication();
                authenticationRequired = !authenticationSuccessful;
            }

            if (authenticationRequired)
            {
                _navigationManager.NavigateTo($"/ClientLogin/{flyoutMenuModel.Id}", false);
            }
            else
            {
                if (!(await _contentService.ValidatePermission(PublicationId)))
                {
                    await Microsoft.Maui.Controls.Application.Current!.MainPage!.DisplayAlert(Constants.NoPermissionTitle, "You do not have permission to view this article, please purchase subscription.", "Close");
                    return;
                }
                // The mixed-stream route carries the article id, a segment made of two quote
                // characters, and the parent issue id; the body then switches to the parent issue.
                if (isMixedStreamContent)
                {
                    _navigationManager.NavigateTo($"content-carousel/IssueBased/{flyoutMenuModel.Id}/\"\"/{flyoutMenuModel.ParentId}", false);
                    ChangeFlyoutMenuBody?.Invoke(flyoutMenuModel.ParentId);
                }
                else
                {
                    if (ContentTypes.IssueBased == contentType)
                        _navigationManager.NavigateTo($"content-carousel/IssueBased/{flyoutMenuModel.Id}", false);
                    else
                        _navigationManager.NavigateTo($"SelectionDetails/{flyoutMenuModel.Id}", false);

                    ChangeFlyoutMenuBody?.Invoke(flyoutMenuModel.Id!);
                }
            }
            // Reached on every path that doesn't return early, including the login redirect.
            this._refreshFlyoutMenuService.CallRequestRefresh();
        }

        /// <summary>
        /// The same button starts a download, queues it behind an active one, or cancels a queued
        /// one, depending on the item's flags.
        /// </summary>
        private async Task DownloadIssueClicked(string id)
        {
            if (Microsoft.Maui.Networking.Connectivity.NetworkAccess != Microsoft.Maui.Networking.NetworkAccess.Internet)
            {
                await Microsoft.Maui.Controls.Application.Current!.MainPage!.DisplayAlert("Offline", $"You appear to be offline, please connect to the internet to login", "Close");
                return;
            }

            // Authentication is always validated here, but it only blocks the download when
            // LoginRequire is set.
            bool authenticationSuccessful = await ValidateAuthentication();
            if(_appConfig.LoginRequire && !authenticationSuccessful)
            {
                _navigationManager.NavigateTo($"/ClientLogin/{id}", false);
                this._refreshFlyoutMenuService.CallRequestRefresh();
                return;
            }

            if (!(await _contentService.ValidatePermission(PublicationId)))
            {
                await Microsoft.Maui.Controls.Application.Current!.MainPage!.DisplayAlert(Constants.NoPermissionTitle, "You do not have permission to view this article, please purchase subscription.", "Close");
                return;
            }

            // The stored folder state is checked first, then the in-memory flags, so an already
            // downloaded or running item does nothing.
            var availableFolder = await _contentRepository.CheckFolderAvailableAsync(id);
            if (availableFolder.IsDownloaded)
                return;

            var item = items.FirstOrDefault(x => x.Id == id);
            if (item!.IsDownloaded || item.IsDownloading)
                return;

            // Clicking an item that is already waiting cancels it: it leaves the queue, is
            // reported as cancelled, and its pending download record is deleted.
            if (item.IsDownloadWaiting)
            {
                downloadQue.Remove(id);
                item.IsDownloadWaiting = false;
                _contentService.UpdateCancelledDownloads(id);
                await _contentRepository.DeleteDownload(id);
                await InvokeAsync(StateHasChanged);
                return;
            }

            // Another item of this list is downloading, so this id joins the end of the queue and
            // is marked in the repository as queued.
            if (items.Any(x => x.IsDownloading))
            {
                downloadQue.Add(id);
                item.IsDownloadWaiting = true;
                await _contentRepository.UpdateFolderIsDownloadingQueueAsync(id);
                await InvokeAsync(StateHasChanged);
                return;
            }

            // The active id and item are recorded before any event can arrive, because
            // CompleteDownload and Refresh depend on them.
            this.downloadingItemId = id;
            currentItem = item;
            currentItem.ProgressBarValue = 0;
            currentItem.IsDownloading = true;
            await InvokeAsync(StateHasChanged);
            await _contentRepository.UpdateFolderIsDownloadingAsync(id);

            _contentService.UpdateDownloads(id);

            // The handlers are kept in locals so that exactly these delegates can be unsubscribed
            // after the loop.
            Action refreshHandler = async () => await Refresh();
            Action<string, bool> completeHandler = async (string e, bool downloaded) => await CompleteDownload(e, downloaded);
            _refreshService.RefreshRequested += refreshHandler;
            _contentService.CompleteRequested += completeHandler;

            // The download runs on the thread pool without being awaited; its result comes back
            // only through CompleteRequested.
            _ = Task.Run(() => _contentService.GetDownloadTemplate(id));

            // This polls every 50 ms until CompleteDownload ends this item's download, whether it
            // was stored or failed. The handlers below stay subscribed for that whole time, so
            // progress and completion reach this component.
            while (item.IsDownloading)
            {
                await Task.Delay(50);
            }

            _refreshService.RefreshRequested -= refreshHandler;
            _contentService.CompleteRequested -= completeHandler;
            // A failed download ends here without an analytics event.
            if (!item.IsDownloaded)
                return;

            var folder = await _contentRepository.GetFolderAsync(id);
            var folderHeader = folder?.Name;
            TrackEvent("download_issue", folderHeader!);
        }

        /// <summary>
        /// Completion events can arrive for any id. The id is first removed from the queue if
        /// present, and nothing else happens unless it is the active download.
        /// </summary>
        private async Task CompleteDownload(string id, bool downloaded)
        {
            if (downloadQue.Contains(id))
            {
                downloadQue.Remove(id);
            }
            if (this.downloadingItemId != id)
            {
                return;
            }
            var currentDownloadingItem = items.FirstOrDefault(x => x.Id == this.downloadingItemId);

            // On success the bar is shown full for 500 ms before the item is marked downloaded.
            // Clearing IsDownloading after that ends the polling loop in DownloadIssueClicked.
            if (downloaded)
            {
                currentDownloadingItem!.ProgressBarValue = 1;
                await InvokeAsync(StateHasChanged);
                await Task.Delay(500);
                currentDownloadingItem.IsDownloaded = true;
                await InvokeAsync(StateHasChanged);
                currentDownloadingItem.IsDownloading = false;
                await InvokeAsync(StateHasChanged);
                await _contentRepository.UpdateFolderDownloadedAsync(id);

                _contentService.UpdateDownloads(id);
            }
            else
            {
                currentDownloadingItem!.ProgressBarValue = 0;
                currentDownloadingItem.IsDownloaded = false;
                currentDownloadingItem.IsDownloading = false;
                await InvokeAsync(StateHasChanged);
            }
            // Example: A downloads while B and C wait. A's completion starts B, and the queue
            // stays [B, C]. B's completion removes B, leaving [C], and starts C. Each start awaits
            // the whole next download, so the calls nest.
            if (downloadQue.Count > 0)
            {
                var firstDownloadQueItem = downloadQue.FirstOrDefault();

                // The waiting flag must be cleared first; otherwise DownloadIssueClicked would
                // treat the click as a cancellation.
                items.FirstOrDefault(x => x.Id == firstDownloadQueItem)!.IsDownloadWaiting = false;
                await InvokeAsync(StateHasChanged);
                await DownloadIssueClicked(firstDownloadQueItem!);
            }
        }

        /// <summary>
        /// The progress bar's Max is 1, so Percentage is shown as a fraction of 1.
        /// </summary>
        private async Task Refresh()
        {
            currentItem!.ProgressBarValue = _refreshService.Percentage;
            await InvokeAsync(StateHasChanged);
        }

        private async Task<bool> ValidateAuthentication()
        {
            return await _contentRepository.ValidateAuthentication();
        }

        /// <summary>
        /// Only DownloadDeleted is removed here; the download handlers are removed by
        /// DownloadIssueClicked once its loop ends.
        /// </summary>
        public void Dispose()
        {
            _contentService.DownloadDeleted -= HandleChange;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        // This method is called by the Set accessor of each property.  
        // The CallerMemberName attribute that is applied to the optional propertyName  
        // parameter causes the property name of the caller to be substituted as an argument.  
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Sends the event key with the downloaded folder's name as its value.
        /// </summary>
        private async void TrackEvent(string key, string value)
        {
            _aptabaseAnalyticsService.TrackEventObject(key, value);
        }

        /// <summary>
        /// Sequence numbers are fixed per source position and repeat for each loop iteration, which
        /// keeps Blazor's diffing stable.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flyout-menu-panel-header flyout-menu-item flyout-menu-panel");
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenPanel));
            builder.OpenElement(3, "h4");
            // No stopPropagation is set, so a click on the name runs GoToHomePage and also reaches
            // OpenPanel on the enclosing header div.
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToHomePage));
            builder.AddContent(5, Name);
            builder.CloseElement();
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "collapse-icon");
            // The header shows one of two configured arrow icons depending on whether the panel is
            // open.
            if (openPanel)
            {
                builder.OpenElement(8, "img");
                builder.AddAttribute(9, "class", "down-arrow");
                builder.AddAttribute(10, "src", _appConfig.ArrowUpIcon);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(11, "img");
                builder.AddAttribute(12, "class", "up-arrow");
                builder.AddAttribute(13, "src", _appConfig.ArrowDownIcon);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(14, "div");
            // The "active" class is added only while the panel is open.
            builder.AddAttribute(15, "class", "flyout-menu-body-panel " + (openPanel ? "active" : ""));
            foreach (var item in items)
            {
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "flyout-menu-item flyout-menu-content");
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "d-flex justify-content-between align-items-center");
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "style", "width: calc(100% - 50px)");
                builder.OpenElement(22, "a");
                // Each lambda captures that iteration's item, so a click opens the item it was
                // rendered for.
                builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => IssueClicked(item)));
                builder.AddAttribute(24, "class", "d-block");
                builder.AddAttribute(25, "style", "width: 100%");
                builder.OpenElement(26, "p");
                builder.AddAttribute(27, "class", "flyout-menu-issue-name multiline-text");
                builder.AddContent(28, item.Name);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                if (showDownloadOption)
                {
                    builder.OpenElement(29, "div");
                    builder.AddAttribute(30, "class", "flyout-menu-content-div");
                    builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DownloadIssueClicked(item.Id!)));
                    // Icon priority: downloaded first, then waiting (a close icon whose click
                    // cancels), then the download icon for idle items. While downloading no icon
                    // is shown and the progress bar below appears instead.
                    if (item.IsDownloaded)
                    {
                        builder.AddMarkupContent(32, "<img src=\"Images/Default/downloaded.png\" class=\"flyout-menu-content-image\">");
                    }
                    else if (item.IsDownloadWaiting)
                    {
                        builder.AddMarkupContent(33, "<img src=\"Images/Default/close.svg\" class=\"flyout-menu-content-image\">");
                    }
                    else if (!item.IsDownloading && !item.IsDownloaded)
                    {
                        builder.OpenElement(34, "img");
                        builder.AddAttribute(35, "src", _appConfig.DownloadIcon);
                        builder.AddAttribute(36, "class", "flyout-menu-content-image");
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
                // The bar is bound to ProgressBarValue, which Refresh and CompleteDownload update
                // during the download.
                if (item.IsDownloading)
                {
                    builder.OpenElement(37, "div");
                    builder.AddAttribute(38, "class", "download-flyout");
                    builder.OpenComponent<MudBlazor.MudProgressLinear>(39);
                    builder.AddComponentParameter(40, "Color", MudBlazor.Color.Primary);
                    builder.AddComponentParameter(41, "Value", item.ProgressBarValue);
                    builder.AddComponentParameter(42, "Max", 1d);
                    builder.CloseComponent();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }
}
