/*
 * Loads the section folder named by ArticleId, shows its name, subtitle and image, and downloads
 * its contents first if the folder is not yet marked downloaded. LoadSectionData runs the whole
 * sequence. It updates _percentage for the progress display, waits on the download while a
 * temporary refresh subscription passes progress through, and then calls LoadContent. LoadContent
 * walks subfolders recursively through LoadSubContent and builds the flat items list for the
 * submenu. WeakReferenceMessenger messages tell other components to show and reload the submenu,
 * and OpenIssue navigates to the first entry in items.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.Models.Enums;
using TalsaFen.Core.Models.Menu;
using TalsaFen.Core.Models.WeakReferenceMessenger;
using TalsaFen.Core.RefreshServices.Interfaces;
using TalsaFen.Core.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TalsaFen.Client.Pages
{
    public partial class SectionDetailsPage : ComponentBase
    {
        [Inject] private IAptabaseAnalyticsService _aptabaseAnalyticsService { get; set; } = null!;

        [Inject] private NavigationManager _navigationManager { get; set; } = null!;

        [Inject] private IJSRuntime JS { get; set; } = null!;

        [Inject] private IAppConfig _appConfig { get; set; } = null!;

        [Inject] private IContentRepository _contentRepository { get; set; } = null!;

        [Inject] private IContentService _contentService { get; set; } = null!;

        [Inject] private IRefreshInstallProgressService _refreshService { get; set; } = null!;

        [Parameter]
        public string ArticleId { get; set; } = null!;

        /// <summary>
        /// Not a route parameter; LoadContent sets it to ArticleId, and it is then sent in both
        /// messenger payloads.
        /// </summary>
        public string ParentId { get; set; } = null!;

        public string filter { get; set; } = null!;

        /// <summary>
        /// Progress fraction raised in fixed steps (0.1, 0.125, 0.15, 0.2) during loading, then
        /// copied from the refresh service while a download runs.
        /// </summary>
        public double _percentage { get; set; }

        public string sectionImage { get; set; } = null!;

        /// <summary>
        /// Filled depth-first: each folder is followed by its own articles, then by its subfolders'
        /// entries.
        /// </summary>
        private readonly List<FlyoutSubmenuModel> items = [];

        public bool showSubtitleDetails { get; set; } = false;

        /// <summary>
        /// False only while a download is in progress; OpenIssue does nothing until LoadSectionData
        /// sets it back to true.
        /// </summary>
        public bool downlaodedArticalData { get; set; } = true;

        private Folder currentFolder = null!;

        private string folderName = string.Empty;

        private string folderSubTitle = string.Empty;

        private string downloadOverlayIcon = string.Empty;

        protected override async Task OnInitializedAsync()
        {
            // Runs before loading, so the header is present when UpdateHeader sets its title.
            await JS.InvokeVoidAsync("showHeaderIfMissing");
            downloadOverlayIcon = _appConfig.GetConfigurationValue<string>("DownloadOverlayIcon");
            await LoadSectionData();
            // Looked up again only to get a name for analytics; a missing folder sends a null
            // value.
            var folder = await _contentRepository.GetFolderAsync(ArticleId);
            TrackEvent("open_template", folder?.Name);
        }

        private async Task LoadSectionData()
        {
            _percentage = 0.1;
            // Null when the folder is not available, which skips the header, image and download
            // steps but still runs LoadContent.
            currentFolder = await _contentRepository.CheckFolderAvailableAsync(ArticleId);
            if (currentFolder != null)
            {
                _contentService.UpdateHeader("defaultStyles", "", "", "", currentFolder.Name);
                _percentage = 0.125;
                this.showSubtitleDetails = _appConfig.GetConfigurationValue<bool>("HasSubtitleDetails");
                folderName = currentFolder.Name;
                folderSubTitle = currentFolder.Subtitle;
                // Re-renders early so the name and subtitle appear before the image lookup and any
                // download finish.
                await InvokeAsync(StateHasChanged);
                var img = await _contentRepository.GetImageLocationByIdAsync(currentFolder.ImageId) ?? new Image();
                _percentage = 0.15;

                if (!string.IsNullOrEmpty(img.Location))
                {
                    // Locations on any of the three listed hosts are already absolute and are used
                    // as they are. Any other location is treated as relative, so "/img/a.png"
                    // becomes CysaVexDomain + "/img/a.png".
                    if (!img.Location.Contains("https://imagestore.example") && !img.Location.Contains("https://app.example/") && !img.Location.Contains("https://admin.example/"))
                    {
                        sectionImage = _appConfig.CysaVexDomain + img.Location;
                        await InvokeAsync(StateHasChanged);
                    }
                    else
                    {
                        sectionImage = img.Location;
                        await InvokeAsync(StateHasChanged);
                    }
                }

                _percentage = 0.2;

                if (!currentFolder.IsDownloaded)
                {
                    downlaodedArticalData = false;
                    await InvokeAsync(StateHasChanged);
                    // Kept in a local so the same delegate instance can be removed after the
                    // download ends.
                    Action refreshHandler = async () => await Refresh();
                    _refreshService.RefreshRequested += refreshHandler;
                    // The download runs on a pool thread and is polled every 50 ms, so this method
                    // yields and Refresh can re-render progress meanwhile.
                    var downloadTask = Task.Run(() => _contentService.GetDownloadIssue(ArticleId));
                    while (!downloadTask.IsCompleted)
                    {
                        await Task.Delay(50);
                    }
                    _refreshService.RefreshRequested -= refreshHandler;
                    // A download that threw or stored nothing leaves the folder not downloaded, so
                    // the next visit tries again.
                    currentFolder.IsDownloaded = downloadTask.IsCompletedSuccessfully && downloadTask.Result;
                }

                // Falls back to the image stored for the issue when the folder's own image gave no
                // location.
                if (string.IsNullOrEmpty(sectionImage))
                {
                    img = await _contentRepository.GetImageLocationByIssueIdAsync(ArticleId) ?? new Image();

                    if (img != null)
                    {
                        sectionImage = _appConfig.CysaVexDomain + img.Location;
                        await InvokeAsync(StateHasChanged);
                    }
                }
            }

            // Contents are loaded, and the folder is marked downloaded unless its download above
            // failed, even when no folder record was found above.
            await LoadContent(ArticleId);
            // The null-conditional makes a missing folder count as downloaded, so only a failed
            // download skips the update.
            if (currentFolder?.IsDownloaded != false)
                await _contentRepository.UpdateFolderDownloadedAsync(ArticleId);
            // Sent after items is filled so listeners show the submenu with its panel closed and
            // reload its content.
            var model = new WeakReferenceModel()
            {
                ShowSubMenu = true,
                OpenSubMenuPanel = false,
                ParentId = this.ParentId,
                SectionParentId = this.ParentId,
                NeedToLoadContainAgain = true
            };

            WeakReferenceMessenger.Default.Send(new WeakReferenceMessage(model));
            downlaodedArticalData = true;
        }

        /// <summary>
        /// Called on each RefreshRequested event during a download. It uses InvokeAsync because the
        /// event may arrive off the renderer's context.
        /// </summary>
        private async Task Refresh()
        {
            _percentage = _refreshService.Percentage;
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// The folder tree comes first, then the direct child articles of parentId. Each list is
        /// deduplicated by Id and sorted by Level, then Order.
        /// </summary>
        private async Task LoadContent(string parentId)
        {
            ParentId = ArticleId;
            var folders = await _contentRepository.GetFoldersByParentId(parentId);
            folders = folders
            .DistinctBy(x => x.Id)
            .OrderBy(x => x.Level)
            .ThenBy(x => x.Order)
            .ToList();
            await LoadSubContent(folders);
            var articles = await _contentRepository.GetAllChildArticlesAsync(parentId);

            if (articles != null && articles.Count > 0)
            {
                articles = articles
                .DistinctBy(x => x.Id)
                .OrderBy(x => x.Level)
                .ThenBy(x => x.Order)
                .ToList();
                items.AddRange(
                articles.Select(x => new FlyoutSubmenuModel
                {
                    Id = x.Id,
                    ParentId = x.ParentId,
                    Name = x.Name,
                    HasChildren = false,
                    PanelOpened = false,
                }));
            }
        }

        /// <summary>
        /// Recursive. count is local to each call, so background colours restart from the first
        /// colour at every nesting level.
        /// </summary>
        private async Task LoadSubContent(List<Folder> folders)
        {
            var count = 0;

            foreach (var folder in folders)
            {
                var itemBgColor = string.Empty;
                if (_appConfig.HasSectionItemColor)
                {
                    var bgColors = _appConfig.SectionItemBgColors;
                    if (!string.IsNullOrEmpty(bgColors))
                    {
                        // Empty entries are dropped before indexing, so "a,,b" gives "a" to the
                        // first folder and "b" to the second. The colours repeat past the last one.
                        var colors = bgColors.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        // With "red,blue", the folders at indexes 0, 1 and 2 get red, blue and
                        // red.
                        itemBgColor = colors[count % colors.Length];
                    }
                }
                items.Add(new FlyoutSubmenuModel
                {
                    Id = folder.Id,
                    ParentId = folder.ParentId,
                    Name = folder.Name,
                    HasChildren = true,
                    PanelOpened = false,
                    BgColor = itemBgColor
                });

                var articles = await _contentRepository.GetAllChildArticlesAsync(folder.Id);

                // For Issue content, articles keep the repository's order and are not
                // deduplicated.
                if (_appConfig.GetContentType != ContentTypes.Issue)
                {
                    articles = articles
                        .DistinctBy(x => x.Id)
                        .OrderBy(x => x.Level)
                        .ThenBy(x => x.Order)
                        .ToList();
                }

                items.AddRange(
                    articles.Select(x => new FlyoutSubmenuModel
                    {
                        Id = x.Id,
                        ParentId = x.ParentId,
                        Name = x.Name,
                        HasChildren = false,
                        PanelOpened = false,
                    }));

                var subfolders = await _contentRepository.GetFoldersByParentId(folder.Id);

                // Recursion ends at folders without subfolders.
                if (subfolders.Count > 0)
                {
                    await LoadSubContent(subfolders);
                }

                count++;
            }
        }

        private async void OpenIssue()
        {
            // Ignores clicks while a download is running or when nothing was loaded.
            if (!downlaodedArticalData || items.Count == 0) return;
            // The target is the first entry in items: the first top-level folder if there is one,
            // otherwise the first direct article.
            _navigationManager.NavigateTo($"content-carousel/Issue/{items.FirstOrDefault().Id}/{ParentId}/{ArticleId}");
            // Tells the menu to open its panel on this section with the first item selected.
            var rightModel = new WeakReferenceModel()
            {
                ShowSubMenu = false,
                OpenSubMenuPanel = true,
                ParentId = this.ParentId,
                SectionParentId = this.ArticleId,
                ArticalId = items.FirstOrDefault().Id
            };

            WeakReferenceMessenger.Default.Send(new WeakReferenceMessage(rightModel));
        }


        /// <summary>
        /// async void makes the call fire-and-forget, so callers continue without waiting.
        /// </summary>
        private async void TrackEvent(string key, string value)
        {
            _aptabaseAnalyticsService.TrackEventObject(key, value);
        }
    }
}
