/*
 * Renders one publication as a collapsible flyout section whose body lists that publication's
 * issues, each as a link with a progress bar while it downloads. The issue list is loaded when the
 * component starts, and an issue is reset whenever the content service reports its download
 * deleted. A click on the publication name goes to its home page, while a click on an issue passes
 * connectivity, login and permission checks before navigating. Downloads run one at a time: later
 * requests wait in a queue, progress arrives through the refresh service, and the content
 * service's completion event finishes each download and starts the next queued one.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Networking;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.Models.Enums;
using TalsaFen.Core.Models.Menu;
using TalsaFen.Core.RefreshServices.Interfaces;
using TalsaFen.Core.Services;
using TalsaFen.Core.Services.Interfaces; 
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TalsaFen.Client.Shared.Components;

public class WebFlyoutMenuBody : ComponentBase, IDisposable
{
    [Inject] private IAptabaseAnalyticsService _aptabaseAnalyticsService { get; set; }

    /// <summary>
    /// Whether the issue list is shown. The header click flips it, and it starts open when this
    /// publication is the globally selected one.
    /// </summary>
    private bool openPanel = false;
    private bool isDarkTheme = false;

    /// <summary>
    /// The item whose progress bar Refresh updates; DownloadIssueClicked points it at each download
    /// it starts.
    /// </summary>
    private FlyoutMenuModel currentItem = new();

    public ContentTypes contentType;

    [Parameter]
    public Action<string> ChangeFlyoutMenuBody { get; set; }

    [Parameter]
    public string PublicationId { get; set; }

    [Parameter]
    public string Name { get; set; }

    [Parameter]
    public string HexColor { get; set; }

    private List<FlyoutMenuModel> _items = new();

    /// <summary>
    /// Setting the whole list raises PropertyChanged, but changing a single item's flags does not.
    /// </summary>
    public List<FlyoutMenuModel> items
    {
        get
        {
            return _items;
        }
        set
        {
            _items = value;
            NotifyPropertyChanged(nameof(items));
        }
    }

    /// <summary>
    /// Ids waiting to download, in request order. A queued id stays here while its own download
    /// runs and leaves only when CompleteDownload sees its result or the user cancels it.
    /// </summary>
    private readonly List<string> downloadQue = new();
    /// <summary>
    /// Id of the single active download; CompleteDownload ignores results for any other id.
    /// </summary>
    private string downloadingItemId = string.Empty;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "flyout-menu-panel-header flyout-menu-item flyout-menu-panel");
        // No stopPropagation is set, so a click on the name heading inside this div also reaches
        // this handler and runs OpenPanel as well as GoToHomePage.
        __builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenPanel));

        __builder.OpenElement(3, "h4");
        __builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToHomePage));
        __builder.AddContent(5, Name);
        __builder.CloseElement();

        __builder.AddMarkupContent(6, "\r\n    ");

        __builder.OpenElement(7, "div");
        __builder.AddAttribute(8, "class", "collapse-icon");

        if (openPanel)
        {
            __builder.OpenElement(9, "img");
            __builder.AddAttribute(10, "class", "down-arrow");
            __builder.AddAttribute(11, "src", _appConfig.ArrowUpIcon);
            __builder.CloseElement();
        }
        else
        {
            __builder.OpenElement(12, "img");
            __builder.AddAttribute(13, "class", "up-arrow");
            __builder.AddAttribute(14, "src", _appConfig.ArrowDownIcon);
            __builder.CloseElement();
        }

        __builder.CloseElement();

        __builder.CloseElement();

        __builder.AddMarkupContent(15, "\r\n");

        __builder.OpenElement(16, "div");
        // The body and its items are always rendered; only the "active" class, added while
        // openPanel is true, marks the open state.
        __builder.AddAttribute(17, "class", "flyout-menu-body-panel " + (openPanel ? "active" : ""));

        foreach (var item in items)
        {
            __builder.OpenElement(18, "div");
            __builder.AddAttribute(19, "class", "flyout-menu-item flyout-menu-content");

            __builder.OpenElement(20, "div");
            __builder.AddAttribute(21, "class", "d-flex justify-content-between align-items-center");

            __builder.OpenElement(22, "div");
            __builder.AddAttribute(23, "style", "width: calc(100% - 50px)");

            __builder.OpenElement(24, "a");
            // The lambda captures this iteration's item, so each link passes its own id.
            __builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => IssueClicked(item.Id)));
            __builder.AddAttribute(26, "class", "d-block");
            __builder.AddAttribute(27, "style", "width: 100%");

            __builder.OpenElement(28, "p");
            __builder.AddAttribute(29, "class", "flyout-menu-issue-name multiline-text");
            __builder.AddContent(30, item.Name);
            __builder.CloseElement();

            __builder.CloseElement();

            __builder.CloseElement();

            __builder.CloseElement();

            if (item.IsDownloading)
            {
                __builder.OpenElement(31, "div");
                __builder.AddAttribute(32, "class", "download-flyout");

                __builder.OpenComponent<MudBlazor.MudProgressLinear>(33);
                __builder.AddComponentParameter(34, "Color", MudBlazor.Color.Primary);
                // Max is 1, so ProgressBarValue is a fraction: 0.25 draws a quarter-filled bar,
                // and CompleteDownload sets 1 for a full one.
                __builder.AddComponentParameter(35, "Value", item.ProgressBarValue);
                __builder.AddComponentParameter(36, "Max", 1d);
                __builder.CloseComponent();

                __builder.CloseElement();
            }

            __builder.CloseElement();
        }

        __builder.CloseElement();

        if (hasError)
        {
            __builder.OpenComponent<GenericInfo>(37);
            __builder.AddComponentParameter(38, "Title", errorTitle);
            __builder.AddComponentParameter(39, "Message", errorMessage);
            __builder.AddComponentParameter(40, "Close", EventCallback.Factory.Create(this, ClosePopupEventTriggered));
            __builder.CloseComponent();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        // GetIssues is async void and is not awaited, so initialization goes on and the first
        // render can show an empty list until the folders arrive.
        GetIssues();

        // Dispose removes this same handler, so the subscription lasts for the component's
        // lifetime.
        _contentService.DownloadDeleted += HandleChange;

        isDarkTheme = _appConfig.IsDarkTheme;
        contentType = _appConfig.GetContentType;

        if (_global.SelectedPublicationId == PublicationId)
        {
            openPanel = true;
        }
    }

    /// <summary>
    /// Puts the matching issue back into the not-downloaded state; ids not in this list are
    /// ignored. No re-render is requested here, so the change shows at the next render.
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
        var folders = await _contentRepository.GetAllMasterFoldersAsync(PublicationId);
        // Folders can repeat an Id; DistinctBy keeps the first of each, so every issue appears
        // once.
        items = folders.DistinctBy(x => x.Id).Select(x => new FlyoutMenuModel { Id = x.Id, Name = x.Name, IsDownloaded = x.IsDownloaded, IsDownloading = x.IsDownloading }).ToList();

        foreach (var item in items)
        {
            // Each issue's downloaded flag is rechecked one folder at a time; when a check throws,
            // the item keeps the flag taken from the folder list.
            try
            {
                var folder = await _contentRepository.CheckFolderAvailableAsync(item.Id);
                item.IsDownloaded = folder.IsDownloaded;
            }
            catch (Exception ex)
            {

            }
        }

        // Goes through InvokeAsync because this method runs outside the render cycle and can
        // resume after it.
        await InvokeAsync(StateHasChanged);
    }

    private void OpenPanel()
    {
        // Also makes this the selected publication, which OnInitializedAsync uses to open the
        // panel when the component is created again.
        _global.SelectedPublicationId = PublicationId;
        openPanel = !openPanel;
    }

    private async void GoToHomePage()
    {
        _global.SelectedPublicationId = PublicationId;
        _global.HeaderName = Name;
        _global.PreviousUri = "FlyoutSubMenu";

        _contentService.UpdateHeader("MenuPublication", string.Empty, string.Empty, string.Empty, Name);
        _contentService.CallRefreshHomePageAfterPublicationChange(PublicationId);
        _refreshFlyoutMenuService.CallRequestRefresh();
    }

    private async void IssueClicked(string id)
    {
        // Offline, an issue can still be opened when the helper's offline check for it returns
        // true; otherwise an alert is shown and nothing else happens.
        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            var result = await _helper.CheckOfflineBehaviour(id);

            if (!result)
            {
                await Application.Current.MainPage.DisplayAlert("Offline", "You appear to be offline, please connect to the internet to login", "Close");
                return;
            }
        }

        // login ends true only when login is required and authentication fails; authentication is
        // not checked at all when login is not required.
        var login = _appConfig.LoginRequire;

        if (login)
            login = !await ValidateAuthentication();

        if (login)
        {
            _navigationManager.NavigateTo("/ClientLogin/" + id);
        }
        else
        {
            // Permission is checked for the whole publication, not for the issue id.
            var hasPermission = await _contentService.ValidatePermission(PublicationId);

            if (!hasPermission)
            {
                hasError = true;
                errorTitle = Constants.NoPermissionTitle;
                errorMessage = Constants.NoPermissionMessage;
                await InvokeAsync(StateHasChanged);
                return;
            }

            // IssueBased content opens the issue carousel; any other content type opens the
            // selection details page.
            if (contentType == ContentTypes.IssueBased)
                _navigationManager.NavigateTo("content-carousel/IssueBased/" + id);
            else
                _navigationManager.NavigateTo("SelectionDetails/" + id);
        }

        // Reached after both the login redirect and the normal navigation, but not after the
        // offline or permission exits.
        _refreshFlyoutMenuService.CallRequestRefresh();
    }

    /// <summary>
    /// Starts, queues or cancels one issue's download, and for a started download waits until it
    /// ends. A click on a downloaded or downloading issue does nothing, a click on a waiting one
    /// cancels it, and a click while another issue downloads queues it. With A downloading,
    /// clicking B queues B, clicking B again removes it, and clicking C queues C to start once A
    /// completes.
    /// </summary>
    private async Task DownloadIssueClicked(string id)
    {
        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            await Application.Current.MainPage.DisplayAlert("Offline", "You appear to be offline, please connect to the internet to login", "Close");
            return;
        }
        else
        {
            // Authentication is checked even when login is not required, but it only blocks when
            // login is required.
            var result = await ValidateAuthentication();

            var login = _appConfig.LoginRequire;

            if (login && !result)
            {
                _navigationManager.NavigateTo("/ClientLogin/" + id);
                _refreshFlyoutMenuService.CallRequestRefresh();
                return;
            }
        }

        var folder = await _contentRepository.CheckFolderAvailableAsync(id);

        // The stored folder state is checked before the in-memory item, so an issue already
        // downloaded in storage is not fetched again.
        if (folder.IsDownloaded)
        {
            return;
        }

        var item = items.FirstOrDefault(x => x.Id == id);

        if (item.IsDownloaded || item.IsDownloading)
            return;

        if (item.IsDownloadWaiting)
        {
            downloadQue.Remove(id);
            item.IsDownloadWaiting = false;
            _contentService.UpdateCancelledDownloads(id);
            await _contentRepository.DeleteDownload(id);
            await InvokeAsync(StateHasChanged);
            return;
        }

        // Only one download runs at a time; the queued state is also written through the
        // repository.
        if (items.Any(x => x.IsDownloading))
        {
            downloadQue.Add(id);

            item.IsDownloadWaiting = true;


            await _contentRepository.UpdateFolderIsDownloadingQueueAsync(id);

            await InvokeAsync(StateHasChanged);

            return;
        }

        // currentItem is set before the refresh handler is attached, because Refresh writes
        // progress into it.
        downloadingItemId = id;
        currentItem = item;

        currentItem.ProgressBarValue = 0;
        currentItem.IsDownloading = true;

        await InvokeAsync(StateHasChanged);

        await _contentRepository.UpdateFolderIsDownloadingAsync(id);

        _contentService.UpdateDownloads(id);

        // The handlers are kept in locals so the same instances are removed after the wait.
        Action refreshHandler = async () =>
        {
            await Refresh();
        };

        Action<string, bool> completeHandler = async (id, downloaded) =>
        {
            await CompleteDownload(id, downloaded);
        };

        _refreshService.RefreshRequested += refreshHandler;

        _contentService.CompleteRequested += completeHandler;

        // The download runs on the thread pool and is not awaited. Its end is learnt only through
        // CompleteRequested, whose handler clears item.IsDownloading and so releases the loop
        // below.
        _ = Task.Run(() => _contentService.GetDownloadTemplate(id));

        // Checks every 50 ms until CompleteDownload ends this item's download, stored or failed.
        while (item.IsDownloading)
        {
            await Task.Delay(50);
        }

        // Removing the handlers here stops progress and completion events from reaching this call
        // after its download has ended.
        _refreshService.RefreshRequested -= refreshHandler;

        _contentService.CompleteRequested -= completeHandler;

        // A failed download is not tracked; only a stored one records the analytics event with the
        // folder's name.
        if (!item.IsDownloaded)
            return;

        var dbFolder = await _contentRepository.GetFolderAsync(id);

        TrackEvent("download_issue", dbFolder?.Name);
    }


    /// <summary>
    /// Finishes the active download, then starts the next queued one. A result for any id other
    /// than downloadingItemId only drops that id from the queue. For example, A downloads with B
    /// and C queued: A succeeds, its bar fills, it is marked downloaded and stored, then B starts
    /// while C stays queued.
    /// </summary>
    private async Task CompleteDownload(string id, bool downloaded)
    {
        if (downloadQue.Contains(id))
        {
            downloadQue.Remove(id);
        }

        if (downloadingItemId != id)
        {
            return;
        }

        var currentDownloadingItem = items.FirstOrDefault(x => x.Id == downloadingItemId);

        if (downloaded)
        {
            currentDownloadingItem.ProgressBarValue = 1;

            await InvokeAsync(StateHasChanged);

            // The half-second pause lets the full bar show before the item switches to downloaded.
            await Task.Delay(500);

            currentDownloadingItem.IsDownloaded = true;

            await InvokeAsync(StateHasChanged);

            // IsDownloaded is set before this line because clearing IsDownloading ends the polling
            // loop in DownloadIssueClicked, and that loop would skip tracking if it saw the item
            // not yet downloaded.
            currentDownloadingItem.IsDownloading = false;

            await InvokeAsync(StateHasChanged);

            await _contentRepository.UpdateFolderDownloadedAsync(id);

            _contentService.UpdateDownloads(id);
        }
        else
        {
            currentDownloadingItem.ProgressBarValue = 0;
            currentDownloadingItem.IsDownloaded = false;
            currentDownloadingItem.IsDownloading = false;

            await InvokeAsync(StateHasChanged);
        }

        if (downloadQue.Count > 0)
        {
            var firstDownloadQueItem = downloadQue.FirstOrDefault();

            var queuedItem = items.FirstOrDefault(x => x.Id == firstDownloadQueItem);

            // Cleared before the call because DownloadIssueClicked treats a waiting item as a
            // request to cancel it.
            queuedItem.IsDownloadWaiting = false;

            await InvokeAsync(StateHasChanged);

            // Awaited, so this completion handler keeps running until the next download has
            // finished too.
            await DownloadIssueClicked(firstDownloadQueItem);
        }
    }

    private async Task Refresh()
    {
        // Percentage is read from the shared refresh service at each refresh event.
        currentItem.ProgressBarValue = _refreshService.Percentage;

        await InvokeAsync(StateHasChanged);
    }

    private async Task<bool> ValidateAuthentication()
    {
        return await _contentRepository.WebValidateAuthentication();
    }

    public void Dispose()
    {
        _contentService.DownloadDeleted -= HandleChange;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
    {
        if (PropertyChanged != null)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    private async void TrackEvent(string key, string value)
    {
        _aptabaseAnalyticsService.TrackEventObject(key, value);
    }

    #region Inject

    [Inject] private TalsaFen.Core.Models.AppStructure.GlobalModel _global { get; set; }
    [Inject] private IHelper _helper { get; set; }
    [Inject] private IAppConfig _appConfig { get; set; }
    [Inject] private Microsoft.Extensions.Configuration.IConfiguration _configuration { get; set; }
    [Inject] private Blazored.LocalStorage.ILocalStorageService localStorage { get; set; }
    [Inject] private IRefreshInstallProgressService _refreshService { get; set; }
    [Inject] private IRefreshFlyoutMenuService _refreshFlyoutMenuService { get; set; }

    [Inject] private IContentService _contentService { get; set; }
    [Inject] private NavigationManager _navigationManager { get; set; }
    [Inject] private IContentRepository _contentRepository { get; set; }

    public string errorMessage;
    public string errorTitle;
    private bool hasError;

    #endregion

    private async Task ClosePopupEventTriggered()
    {
        // The event callback re-renders the component after this handler returns, which removes
        // the popup.
        hasError = false;
    }
}
