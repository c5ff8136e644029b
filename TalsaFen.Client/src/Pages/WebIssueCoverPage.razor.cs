/*
 * Shows an issue's cover page: it looks up the folder for the ArticleId route value, shows its
 * name and cover image, downloads the issue when the folder is not yet stored, and builds a flat
 * list of folder and article entries for a recursive collapsible panel. All loading runs in
 * sequence from OnInitializedAsync. While a download is pending, a handler on the install-progress
 * service copies its percentage into the page, and the handler is removed when the download task
 * ends. After the content is listed, a message goes out on the default WeakReferenceMessenger, and
 * Dispose turns the header refresh request back off.
 */
using Blazored.LocalStorage;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using TalsaFen.Client.Shared.Components;
using TalsaFen.Core.Models.AppStructure;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.Models.Enums;
using TalsaFen.Core.Models.Menu;
using TalsaFen.Core.Models.WeakReferenceMessenger;
using TalsaFen.Core.RefreshServices.Interfaces;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Client.Pages
{
    public class WebIssueCoverPage : ComponentBase, IDisposable
    {
        [Inject]
        private IRefreshWebHeaderService _refreshWebHeaderService { get; set; }
        [Inject]
        private IJSRuntime JS { get; set; }
        [Inject]
        private IAppConfig _appConfig { get; set; }
        [Inject]
        private IContentRepository _contentRepository { get; set; }
        [Inject]
        private IContentService _contentService { get; set; }
        [Inject]
        private IRefreshInstallProgressService _refreshService { get; set; }

        /// <summary>
        /// Issue folder id, used for the folder lookup, the download, the fallback image lookup and
        /// as the root when listing content.
        /// </summary>
        [Parameter]
        public string ArticleId { get; set; }
        /// <summary>
        /// Read only by BuildRenderTree. When false, the page renders an access-denied message
        /// instead of the cover.
        /// </summary>
        private bool hasPermission = true;
        /// <summary>
        /// Set to ArticleId by LoadContent, then passed to the panel and the messenger. It is null
        /// before that.
        /// </summary>
        public string ParentId { get; set; }
        public string filter { get; set; }
        /// <summary>
        /// LoadSectionData sets it in fixed steps of 0.1, 0.125, 0.15 and 0.2. During a download,
        /// Refresh replaces it with the service's Percentage.
        /// </summary>
        public double _percentage { get; set; }

        public string sectionImage { get; set; }
        /// <summary>
        /// While false, BuildRenderTree adds the overlay image and the Downloading flyout. It is
        /// set back to true at the end of LoadSectionData, whether or not the download succeeded.
        /// </summary>
        public bool downlaodedArticalData { get; set; } = true;
        public bool showSubtitleDetails { get; set; }

        private Folder currentFolder;
        private string folderName = string.Empty;
        private string folderSubTitle = string.Empty;
        private string downloadOverlayIcon = string.Empty;
        /// <summary>
        /// Entries are stored depth first and link to their parents only through ParentId. Entries
        /// are only ever appended.
        /// </summary>
        private readonly List<FlyoutSubmenuModel> items = new List<FlyoutSubmenuModel>();

        /// <summary>
        /// The header is requested through JavaScript interop before loading starts. Only after the
        /// whole load, including any download, is awaited does the page ask the header service to
        /// refresh and show the thumbnail navigation.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await JS.InvokeVoidAsync("showHeaderIfMissing");
            downloadOverlayIcon = _appConfig.GetConfigurationValue<string>("DownloadOverlayIcon");
            await LoadSectionData();
            _refreshWebHeaderService.CallRequestRefresh(true);
            _refreshWebHeaderService.CallRefreshThumbNavRequested(true);
        }

        /// <summary>
        /// Loads the cover in a fixed order: folder, header, image, optional download, fallback
        /// image, content list, downloaded flag, then the sub-menu message. Each StateHasChanged
        /// goes through InvokeAsync so that partial results render as they arrive.
        /// </summary>
        private async Task LoadSectionData()
        {
            _percentage = 0.1;
            // A null result skips the header, image and download steps, but content is still
            // listed below.
            currentFolder = await _contentRepository.CheckFolderAvailableAsync(ArticleId);
            if (currentFolder is not null)
            {
                _contentService.UpdateHeader("defaultStyles", "", "", "", currentFolder.Name);
                _percentage = 0.125;
                showSubtitleDetails = _appConfig.GetConfigurationValue<bool>("HasSubtitleDetails");
                this.folderName = currentFolder.Name;
                this.folderSubTitle = currentFolder.Subtitle;
                // Renders the name and subtitle before the slower image and download steps begin.
                await InvokeAsync(StateHasChanged);
                // A missing image record becomes an empty Image, so the code checks Location
                // rather than null.
                var image = await _contentRepository.GetImageLocationByIdAsync(currentFolder.ImageId) ?? new Image();
                _percentage = 0.15;
                if (!string.IsNullOrEmpty(image.Location))
                {
                    // Locations on these absolute hosts are used as they are. Any other location
                    // is treated as a path and prefixed with CysaVexDomain, e.g. "/img/a.jpg"
                    // becomes CysaVexDomain + "/img/a.jpg".
                    if (!(image.Location.Contains("https://images.example") || image.Location.Contains("https://app.example/") || image.Location.Contains("https://admin.example/")))
                    {
                        sectionImage = $"{_appConfig.CysaVexDomain}{image.Location}";
                        await InvokeAsync(StateHasChanged);
                    }
                    else
                    {
                        sectionImage = image.Location;
                        await InvokeAsync(StateHasChanged);
                    }
                }
                _percentage = 0.2;
                if (!currentFolder.IsDownloaded)
                {
                    // Cleared before the wait and rendered at once, so the overlay and the
                    // Downloading flyout show for the whole download.
                    downlaodedArticalData = false;
                    await InvokeAsync(StateHasChanged);
                    // Kept in a variable so the exact same delegate instance can be unsubscribed
                    // once the download ends.
                    Action refreshHandler = async () => await Refresh();
                    _refreshService.RefreshRequested += refreshHandler;

                    // The loop polls every 50 ms with Task.Delay, so this method yields and
                    // progress renders can run in between. It exits when the task has completed,
                    // faulted or been cancelled.
                    var downloadTask = Task.Run(() => _contentService.GetDownloadIssue(ArticleId));
                    while (!downloadTask.IsCompleted)
                    {
                        await Task.Delay(50);
                    }
                    // Removed before the result is read, so later progress events no longer reach
                    // this page.
                    _refreshService.RefreshRequested -= refreshHandler;
                    // A download that threw or stored nothing leaves the folder not downloaded, so
                    // the next visit tries again.
                    currentFolder.IsDownloaded = downloadTask.IsCompletedSuccessfully && downloadTask.Result;
                }
                // Runs only when the folder's own image gave no location. Unlike the host check
                // above, this result is always prefixed with CysaVexDomain.
                if (string.IsNullOrEmpty(sectionImage))
                {
                    image = await _contentRepository.GetImageLocationByIssueIdAsync(ArticleId) ?? new Image();
                    if (image is not null)
                    {
                        sectionImage = $"{_appConfig.CysaVexDomain}{image.Location}";
                        await InvokeAsync(StateHasChanged);
                    }
                }
            }


            // Runs even when no folder was found. The folder is marked downloaded only after its
            // content has been listed, and not when its download above failed.
            await LoadContent(ArticleId);
            // The != false test also passes when no folder was found (null), so that id is marked
            // as well.
            if (currentFolder?.IsDownloaded != false)
                await _contentRepository.UpdateFolderDownloadedAsync(ArticleId);

            // ParentId was set to ArticleId by LoadContent just before this, and it is sent as
            // both ParentId and SectionParentId.
            var weakReferenceModel = new WeakReferenceModel
            {
                ShowSubMenu = true,
                OpenSubMenuPanel = false,
                ParentId = ParentId,
                SectionParentId = ParentId,
                NeedToLoadContainAgain = true
            };
            // Sent through WeakReferenceMessenger.Default, so every recipient registered for
            // WeakReferenceMessage receives it.
            WeakReferenceMessenger.Default.Send(new WeakReferenceMessage(weakReferenceModel));

            // No StateHasChanged call is needed here, because Blazor re-renders when
            // OnInitializedAsync completes.
            downlaodedArticalData = true;
        }
        /// <summary>
        /// Raised by the progress service during the download, which runs inside Task.Run.
        /// InvokeAsync moves the re-render onto the renderer's context.
        /// </summary>
        private async Task Refresh()
        {
            _percentage = _refreshService.Percentage;
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Adds the child folders, each followed by its own subtree, before the parent's own
        /// articles, so folders come first in items. Both lists are de-duplicated by Id, keeping
        /// the first entry, and then ordered by Level and then Order.
        /// </summary>
        private async Task LoadContent(string parentId)
        {
            // This always uses ArticleId, not the parentId argument. In this page's only call the
            // two are the same.
            ParentId = ArticleId;
            var subChildFlds = await _contentRepository.GetFoldersByParentId(parentId);
            subChildFlds = subChildFlds
                .DistinctBy(x => x.Id)
                .OrderBy(x => x.Level).ThenBy(x => x.Order)
                .ToList();
            await LoadSubContent(subChildFlds);
            var articleList = await _contentRepository.GetAllChildArticlesAsync(parentId);
            // The property pattern is false for a null list as well as for an empty one, so
            // neither adds entries.
            if (articleList is { Count: > 0 })
            {
                articleList = articleList
                    .DistinctBy(x => x.Id)
                    .OrderBy(x => x.Level).ThenBy(x => x.Order)
                    .ToList();
                items.AddRange(articleList.Select(x => new FlyoutSubmenuModel
                {
                    Id = x.Id,
                    ParentId = x.ParentId,
                    Name = x.Name,
                    HasChildren = false,
                    PanelOpened = false
                }));
            }
        }
        /// <summary>
        /// Walks the folders depth first: each folder is added, then its articles, then its
        /// subfolders recursively. A folder's whole subtree therefore directly follows it in items.
        /// The subfolder lists are used in the order the repository returns them.
        /// </summary>
        private async Task LoadSubContent(List<Folder> folders)
        {
            // count is the folder's position among its siblings and picks the matching color. For
            // example, "red,,blue" splits to [red, blue], so the second folder gets blue and the
            // third red again. Each recursive call restarts at the first color.
            int count = 0;
            foreach (var folder in folders)
            {
                string bgcolor = String.Empty;
                if (_appConfig.HasSectionItemColor)
                {
                    string fullBGColors = _appConfig.SectionItemBgColors;
                    if (!string.IsNullOrEmpty(fullBGColors))
                    {
                        var colors = fullBGColors.Split(",", StringSplitOptions.RemoveEmptyEntries);
                        bgcolor = colors[count % colors.Length];
                    }
                }
                items.Add(new FlyoutSubmenuModel { Id = folder.Id, ParentId = folder.ParentId, Name = folder.Name, HasChildren = true, PanelOpened = false, BgColor = bgcolor });
                var articleList = await _contentRepository.GetAllChildArticlesAsync(folder.Id);
                // URLBased content keeps the repository's article order as returned, duplicates
                // included.
                if (_appConfig.GetContentType != ContentTypes.URLBased)
                {
                    articleList = articleList
               .DistinctBy(x => x.Id)
               .OrderBy(x => x.Level).ThenBy(x => x.Order)
               .ToList();
                }

                items.AddRange(articleList.Select(x => new FlyoutSubmenuModel
                {
                    Id = x.Id,
                    ParentId = x.ParentId,
                    Name = x.Name,
                    HasChildren = false,
                    PanelOpened = false
                }));
                var subChildFlds = await _contentRepository.GetFoldersByParentId(folder.Id);
                // Recursion stops at folders that have no subfolders.
                if (subChildFlds.Count > 0)
                {
                    await LoadSubContent(subChildFlds);
                }
                // Incremented only after the folder's subtree, so nested folders do not shift the
                // color sequence of this level.
                count++;
            }
        }

        public void Dispose()
        {
            _refreshWebHeaderService.CallRequestRefresh(false);
        }

        /// <summary>
        /// Builds the cover image with an optional download overlay, an optional Downloading
        /// flyout, and the panel once items exist. Each call site keeps a fixed sequence number so
        /// frames match across renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!hasPermission)
            {
                builder.AddMarkupContent(19, "<h3>Access denied</h3>\r\n    ");
                builder.AddMarkupContent(20, "<p>You do not have permission to access this page.</p>");
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "main-container theme-bg-color");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "issue-cover-grid");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "section-image-container");
            builder.OpenElement(6, "img");
            // sectionImage can still be null or empty on early renders, before an image location
            // has been resolved.
            builder.AddAttribute(7, "src", sectionImage);
            builder.CloseElement();
            if (!downlaodedArticalData)
            {
                builder.AddMarkupContent(8, "<img src=\"Images/download_overlay.png\" class=\"download-overlay section-download-image\">");
            }
            builder.CloseElement();

            if (!downlaodedArticalData)
            {
                builder.AddMarkupContent(9, "<div class=\"download-issue-flyout\"><div class=\"progress-loader\"></div>\r\n                    <p>Downloading...</p></div>");
            }

            // Items fill only during LoadContent, so the panel appears on the renders after that.
            if (items.Count > 0)
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "flyout-submenu-body-panel-section");
                // A cascading value makes the list available to the panel and to all of its
                // descendants, at any depth.
                builder.OpenComponent<CascadingValue<List<FlyoutSubmenuModel>>>(12);
                builder.AddComponentParameter(13, "Value", items);
                builder.AddComponentParameter(14, "ChildContent", (RenderFragment)(panelBuilder =>
                {
                    panelBuilder.OpenComponent<WebRecursiveCollapsiblePanel>(15);
                    panelBuilder.AddComponentParameter(16, "ParentId", ParentId);
                    // Passed as the string "false", not as a bool.
                    panelBuilder.AddComponentParameter(17, "IsFromMenu", "false");
                    panelBuilder.AddComponentParameter(18, "SectionParentId", ParentId);
                    panelBuilder.CloseComponent();
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
