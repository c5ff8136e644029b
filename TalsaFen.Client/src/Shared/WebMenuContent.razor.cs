/*
 * Builds a flat, ordered list of folders and articles for a submenu and keeps its selection in
 * step with messages. Initialization loads the tree under parentId, reads that folder's name and
 * stores the id in local storage under "SubmenuId". After the first render the component listens
 * for WeakReferenceMessage, which can reload the list for another section and then marks the open
 * panel and selected article. ChangeFlyoutMenuBody toggles the submenu and returns to home when it
 * closes.
 */
using TalsaFen.Core.RefreshServices.Interfaces;
using TalsaFen.Core.Services.Interfaces;
using Blazored.LocalStorage;
using Microsoft.JSInterop;
using MudBlazor;
using Microsoft.AspNetCore.Components;
using CommunityToolkit.Mvvm.Messaging;
using TalsaFen.Core.Models.WeakReferenceMessenger;
using TalsaFen.Core.Models.Database;
using System.Threading.Tasks;
using TalsaFen.Core.Models.Menu;

namespace TalsaFen.Client.Shared
{
    public partial class WebMenuContent
    {
        [Inject]
        private IAppConfig _appConfig { get; set; }
        [Inject]
        private IRefreshWebHeaderService _refreshWebHeaderService { get; set; }
        [Inject]
        private NavigationManager NavigationManager { get; set; }
        [Inject]
        private ILocalStorageService LocalStorage { get; set; }
        [Inject]
        private ILocalStorageService _localStorage { get; set; }
        [Inject]
        private IContentRepository _contentRepository { get; set; }

        private bool showSubmenu;

        /// <summary>
        /// Each call flips showSubmenu, so a second call closes what the first opened. The id is
        /// stored either way, and closing navigates to the relative "home" route.
        /// </summary>
        private async void ChangeFlyoutMenuBody(string id)
        {
            showSubmenu = !showSubmenu;
            parentId = id;
            if (!showSubmenu)
            {
                NavigationManager.NavigateTo($"home", forceLoad: false, replace: false);
            }
            await InvokeAsync(StateHasChanged);
        }

        [Parameter]
        public string Active { get; set; }

        private string parentId = string.Empty;
        private string IssueName;
        private readonly List<FlyoutSubmenuModel> items = [];

        protected async override Task OnInitializedAsync()
        {
            // parentId starts as the empty string, so this first load uses it unless
            // ChangeFlyoutMenuBody has set another id.
            IssueName = await _contentRepository.GetFolderName(parentId);
            await LoadContent(parentId);
            await _localStorage.SetItemAsync("SubmenuId", parentId);
        }
        protected async override Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // The component registers itself as recipient only once; the messenger holds it
                // weakly.
                WeakReferenceMessenger.Default.Register<WeakReferenceMessage>(this, async (r, m) =>
                {
                    if (m.Value.NeedToLoadContainAgain)
                    {
                        // LoadContent only appends, so without this Clear the reload would
                        // duplicate every entry.
                        items.Clear();
                        await LoadContent(m.Value.SectionParentId);
                    }

                    // The reload above uses SectionParentId even when it is empty, but parentId
                    // only changes for a non-empty value.
                    if (!string.IsNullOrEmpty(m.Value.SectionParentId))
                        parentId = m.Value.SectionParentId;

                    var currentOpenPanel = items.FirstOrDefault(x => x.Id == m.Value.ParentId);

                    // Only the selection flags are reset; panels opened by earlier messages keep
                    // PanelOpened. Example: folder f1 holds article a1. A message with ParentId f1
                    // and ArticalId a1 selects a1 and opens f1. ArticalId a1 with an unknown
                    // ParentId selects a1 and opens nothing.
                    items.ForEach(x => x.IsArticalSelected = false);

                    if (currentOpenPanel != null)
                    {
                        var selectedItem = items.FirstOrDefault(x => x.Id == m.Value.ArticalId);
                        if (selectedItem != null)
                        {
                            selectedItem.IsArticalSelected = true;
                        }

                        currentOpenPanel.PanelOpened = true;
                    }
                    else
                    {
                        var selectedItem = items.FirstOrDefault(x => x.Id == m.Value.ArticalId);
                        if (selectedItem != null)
                        {
                            selectedItem.IsArticalSelected = true;
                        }
                    }

                    // The message can arrive off the renderer, so the re-render goes through InvokeAsync.
                    await InvokeAsync(StateHasChanged);
                });
            }
        }

        /// <summary>
        /// Folders come first, each followed depth-first by its articles and subfolders, and the
        /// parent's own articles go last. Example: root folders F1 and F2, where F1 holds article
        /// a1 and subfolder F3 with article a2. The list becomes F1, a1, F3, a2, F2, then the root
        /// articles.
        /// </summary>
        private async Task LoadContent(string parentId)
        {
            var result = await _contentRepository.GetFoldersByParentId(parentId);
            if (result != null && result.Count > 0)
            {
                // DistinctBy keeps the first entry for each Id; sorting is by Level, then by
                // Order.
                result = result.DistinctBy(x => x.Id)
                    .OrderBy(x => x.Level)
                    .ThenBy(x => x.Order)
                    .ToList();

                await LoadSubContent(result);
            }
            var articles = await _contentRepository.GetAllChildArticlesAsync(parentId);
            if (articles != null && articles.Count > 0)
            {
                articles = articles.DistinctBy(x => x.Id)
                    .OrderBy(x => x.Level)
                    .ThenBy(x => x.Order)
                    .ToList();

                items.AddRange(articles.Select(x => new FlyoutSubmenuModel()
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
        /// The method recurses once per nesting level; folder rows get HasChildren true and article
        /// rows false.
        /// </summary>
        private async Task LoadSubContent(List<Folder> folders)
        {
            foreach (var folder in folders)
            {
                items.Add(new()
                {
                    Id = folder.Id,
                    ParentId = folder.ParentId,
                    Name = folder.Name,
                    HasChildren = true,
                    PanelOpened = false,
                });

                var articles = await _contentRepository.GetAllChildArticlesAsync(folder.Id);
                articles = articles.DistinctBy(x => x.Id)
                    .OrderBy(x => x.Level)
                    .ThenBy(x => x.Order)
                    .ToList();

                items.AddRange(articles.Select(x => new FlyoutSubmenuModel()
                {
                    Id = x.Id,
                    ParentId = x.ParentId,
                    Name = x.Name,
                    HasChildren = false,
                    PanelOpened = false
                }));

                var subFolders = await _contentRepository.GetFoldersByParentId(folder.Id);
                if (subFolders.Count > 0)
                    await LoadSubContent(subFolders);
            }
        }

        public async void HandleClick()
        {
            _refreshWebHeaderService.CallRequestContentRefresh(false);
        }
    }
}
