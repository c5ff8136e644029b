/*
 * Renders the app header and a three-level navigation menu of issues, their sections and their
 * articles, all loaded through the content repository. On start it loads every issue and restores
 * the last issue, section and article ids from browser local storage. If no issue id is stored, it
 * falls back to the newest issue. Clicking an issue or a section loads that item's children into
 * one shared list, which every panel at that level renders. Clicking an article stores its id and
 * forces a full page load, so the next initialization rebuilds the same path from storage.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using TalsaFen.Client.Pages.Components;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Client.Shared
{
    public class NavMenu : ComponentBase
    {
        private string NavMenuStyle
        {
            get
            {
                return collapseNavMenu ? "none" : "flex";
            }
        }

        private void ToggleNavMenu()
        {
            collapseNavMenu = !collapseNavMenu;
        }

        [Inject]
        private ILocalStorageService localStorage { get; set; }

        [Inject]
        NavigationManager navigation { get; set; }

        [Inject]
        IContentRepository _contentRepository { get; set; }

        /// <summary>
        /// The menu starts shown, since nothing on it calls ToggleNavMenu. ToggleNavMenu flips this
        /// flag and NavMenuStyle turns it into the nav's CSS display value.
        /// </summary>
        private bool collapseNavMenu = false;
        private readonly string appName = "Elvanor";
        /// <summary>
        /// Top-level folders shown as issues, filled once in OnInitializedAsync.
        /// </summary>
        private List<Folder> issues = new List<Folder>();
        /// <summary>
        /// Child folders of the issue opened last; every issue panel renders this same list.
        /// </summary>
        private List<Folder> sections = new List<Folder>();
        /// <summary>
        /// Articles of the section opened last; every section panel renders this same list.
        /// </summary>
        private List<Article> articles = new List<Article>();
        /// <summary>
        /// True until the user opens an issue. RenderSections uses it to choose between section
        /// panels that carry IsInitiallyExpanded and panels that do not.
        /// </summary>
        private bool isLoad = true;
        private string? selectedSectionId;
        /// <summary>
        /// Set only from local storage during initialization; RenderArticles uses it to highlight
        /// the matching article.
        /// </summary>
        private string? selectedArticleId;
        private string? selecetedIssueId;

        public async Task SecondaryInitLoad()
        {
            // Picks the issue with the latest PublishedDate. With no issues the id stays null and
            // sections stays empty. The choice is not written to local storage.
            selecetedIssueId = issues.OrderByDescending(x => x.PublishedDate).FirstOrDefault()?.Id;
            if (selecetedIssueId == null)
            {
                return;
            }
            sections = await _contentRepository.GetFoldersByParentId(selecetedIssueId);
        }

        public async Task OnIssueOpen(string id, bool onInit)
        {
            // A user click (onInit false) clears the stored section, since that section belongs to
            // the previous issue, and sets isLoad to false for the rest of the component's life.
            // During initialization both are kept, so the stored section can be restored next.
            if (!onInit)
            {
                isLoad = onInit;
                await localStorage.RemoveItemAsync("sectionId");
            }
            // Stored as a raw string to match GetItemAsStringAsync in OnInitializedAsync;
            // sectionId and articleId use the serializing calls and are read back with
            // GetItemAsync<string>.
            await localStorage.SetItemAsStringAsync("issueId", id);
            sections = await _contentRepository.GetFoldersByParentId(id);
        }

        public async Task OnSectionOpen(string id, bool isLoad = false)
        {
            // Same pattern one level down: a user click drops the stored article, while the
            // restore path passes true to keep it.
            if (!isLoad)
            {
                await localStorage.RemoveItemAsync("articleId");
            }
            await localStorage.SetItemAsync("sectionId", id);
            articles = await _contentRepository.GetAllChildArticlesAsync(id);
        }

        private async Task NavigateToArticle(string id)
        {
            await localStorage.SetItemAsync("articleId", id);
            // forceLoad true reloads the app, so OnInitializedAsync runs again and restores the
            // issue, then the section, then highlights this article from the ids just stored.
            navigation.NavigateTo($"content-carousel/StreamBased/{id}", true);
        }

        protected override async Task OnInitializedAsync()
        {
            issues = await _contentRepository.GetAllMasterFoldersAsync();

            // Whether an issue id is stored decides between restoring the saved path and
            // defaulting to the newest issue.
            selecetedIssueId = await localStorage.GetItemAsStringAsync("issueId");

            if (selecetedIssueId != null)
            {
                // isLoad is still true here, so OnIssueOpen keeps the stored section id. The order
                // matters because sectionId is read only after that call.
                await OnIssueOpen(selecetedIssueId, isLoad);
                selectedSectionId = await localStorage.GetItemAsync<string>("sectionId");
                await OnSectionOpen(selectedSectionId, true);
                selectedArticleId = await localStorage.GetItemAsync<string>("articleId");
            }
            else
            {
                await SecondaryInitLoad();
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // The header strip takes 7% of the height; the nav below is placed at top 7% with 93%
            // height to fill the rest.
            builder.AddAttribute(1, "style", "display: flex; flex-direction: column; height: 7%; border-bottom: 1px solid #ebebeb;");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "style", "padding: 4px; display: flex; align-items: center; position: sticky; z-index: 10; background-color: white; height: 100%; top: 0");
            builder.OpenComponent<DynamicWidget>(4);
            builder.AddComponentParameter(5, "WidgetName", "Header");
            builder.AddComponentParameter(6, "LayoutName", "Main Layout");
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(7, "nav");
            builder.AddAttribute(8, "style", $"display:{NavMenuStyle}; flex-direction: column; background-color: gray; position: absolute; height: 93%; width: 80%; top: 7%; z-index: 10; overflow-y: scroll");
            builder.OpenComponent<MudExpansionPanels>(9);
            // Only one issue panel can be open at a time.
            builder.AddComponentParameter(10, "MultiExpansion", false);
            builder.AddAttribute(11, "ChildContent", (RenderFragment)RenderIssues);
            builder.CloseComponent();
            builder.OpenComponent<ThumbNav>(12);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        private void RenderIssues(RenderTreeBuilder builder)
        {
            foreach (var issue in issues)
            {
                builder.OpenComponent<MudExpansionPanel>(0);
                builder.AddComponentParameter(1, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnIssueOpen(issue.Id, false)));
                builder.AddComponentParameter(2, "Text", issue.Name);
                builder.AddComponentParameter(3, "IsInitiallyExpanded", "expandIssue");
                builder.AddAttribute(4, "ChildContent", (RenderFragment)RenderSectionPanels);
                builder.CloseComponent();
            }
        }

        private void RenderSectionPanels(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudExpansionPanels>(0);
            builder.AddComponentParameter(1, "MultiExpansion", false);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)RenderSections);
            builder.CloseComponent();
        }

        private void RenderSections(RenderTreeBuilder builder)
        {
            // The two branches use different sequence numbers, so the renderer treats panels with
            // and without IsInitiallyExpanded as different frames and does not diff one into the
            // other.
            if (isLoad)
            {
                foreach (var section in sections)
                {
                    builder.OpenComponent<MudExpansionPanel>(0);
                    builder.AddComponentParameter(1, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSectionOpen(section.Id, false)));
                    builder.AddComponentParameter(2, "Text", section.Name);
                    builder.AddComponentParameter(3, "IsInitiallyExpanded", "expandSection");
                    builder.AddAttribute(4, "ChildContent", (RenderFragment)RenderArticles);
                    builder.CloseComponent();
                }
            }

            if (!isLoad)
            {
                foreach (var section in sections)
                {
                    builder.OpenComponent<MudExpansionPanel>(5);
                    builder.AddComponentParameter(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSectionOpen(section.Id, false)));
                    builder.AddComponentParameter(7, "Text", section.Name);
                    builder.AddAttribute(8, "ChildContent", (RenderFragment)RenderArticles);
                    builder.CloseComponent();
                }
            }
        }

        private void RenderArticles(RenderTreeBuilder builder)
        {
            foreach (var article in articles)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateToArticle(article.Id)));
                // Adds the highlight class only to the article whose id matches the one restored
                // from storage.
                builder.AddAttribute(2, "class", "py-2 " + (selectedArticleId == article.Id ? "bg-color-500" : ""));
                builder.AddContent(3, article.Name);
                builder.CloseElement();
            }
        }
    }
}
