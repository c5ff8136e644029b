/*
 * Builds one issue's panel list from the content repository as a single flat list, ordered
 * depth-first. Each folder comes first, then its articles, then its subfolders, and the issue's
 * own articles come last. OnParametersSetAsync rebuilds the list only when ParentId changes, and
 * it records the id under "SubmenuId" in local storage. A messenger registration made in
 * OnInitialized keeps the selected article and its open panel in step with incoming messages.
 * Dispose removes that registration, and GoBack hands ParentId to the parent's callback.
 */
using Blazored.LocalStorage;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.Models.Menu;
using TalsaFen.Core.Models.WeakReferenceMessenger;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Client.Shared.Components
{
    /// <summary>
    /// The flyout's view of one issue: its folders and articles as collapsible panels, with a back
    /// header that returns the flyout to the publication list.
    /// </summary>
    public partial class FlyoutSubmenuBody : IDisposable
    {
        [Inject] private IContentRepository _contentRepository { get; set; }
        [Inject] private ILocalStorageService _localStorage { get; set; }

        [Parameter] public Action<string> ChangeFlyoutMenuBody { get; set; }
        [Parameter] public string ParentId { get; set; }

        private string IssueName;
        private string loadedId;
        private readonly List<FlyoutSubmenuModel> items = [];

        protected override async Task OnParametersSetAsync()
        {
            // Re-renders from the parent pass the same ParentId, so this skips a reload that would
            // rebuild the list.
            if (loadedId == ParentId)
                return;
            loadedId = ParentId;
            // Clearing first stops a new issue's items from being appended to the previous issue's
            // list.
            items.Clear();
            IssueName = await _contentRepository.GetFolderName(ParentId);
            await LoadContent(ParentId);
            await _localStorage.SetItemAsync("SubmenuId", ParentId);
        }

        protected override void OnInitialized()
        {
            // Marks the article the content carousel reports as open, and opens its panel.
            WeakReferenceMessenger.Default.Register<WeakReferenceMessage>(this, async (r, m) =>
            {
                // Messages with ShowSubMenu set are ignored, so the selection changes only on the
                // others.
                if (m.Value.ShowSubMenu)
                    return;
                // Every flag is reset before one is set, so at most one article stays marked.
                items.ForEach(x => x.IsArticalSelected = false);
                var panel = items.FirstOrDefault(x => x.Id == m.Value.ParentId);
                if (panel != null)
                    panel.PanelOpened = true;
                var selected = items.FirstOrDefault(x => x.Id == m.Value.ArticalId);
                if (selected != null)
                    selected.IsArticalSelected = true;
                // The handler can run outside the renderer's context, so the re-render goes
                // through InvokeAsync.
                await InvokeAsync(StateHasChanged);
            });
        }

        private void GoBack() => ChangeFlyoutMenuBody?.Invoke(ParentId);

        /// <summary>
        /// Same order as the web contents menu: each folder, its articles, then its subfolders;
        /// the issue's own articles last.
        /// </summary>
        private async Task LoadContent(string parentId)
        {
            // A null folder list counts as empty, which leaves just the issue's direct articles.
            await LoadSubContent(await _contentRepository.GetFoldersByParentId(parentId) ?? []);
            AddArticles(await _contentRepository.GetAllChildArticlesAsync(parentId));
        }

        private async Task LoadSubContent(List<Folder> folders)
        {
            // DistinctBy keeps the first folder for each Id, and sorting is by Level and then
            // Order. For example, folders at Level 2/Order 1 and Level 1/Order 5 come out Level 1
            // first. Each folder's whole subtree is added before the next sibling.
            foreach (var folder in folders.DistinctBy(x => x.Id).OrderBy(x => x.Level).ThenBy(x => x.Order))
            {
                items.Add(new() { Id = folder.Id, ParentId = folder.ParentId, Name = folder.Name, HasChildren = true });
                AddArticles(await _contentRepository.GetAllChildArticlesAsync(folder.Id));
                await LoadSubContent(await _contentRepository.GetFoldersByParentId(folder.Id) ?? []);
            }
        }

        private void AddArticles(List<Article> articles)
        {
            // A null article list adds nothing and does not throw.
            if (articles == null)
                return;
            items.AddRange(articles.DistinctBy(x => x.Id).OrderBy(x => x.Level).ThenBy(x => x.Order)
                .Select(x => new FlyoutSubmenuModel { Id = x.Id, ParentId = x.ParentId, Name = x.Name }));
        }

        public void Dispose() => WeakReferenceMessenger.Default.UnregisterAll(this);
    }
}
