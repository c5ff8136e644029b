/*
 * Loads the user's bookmarks from the content repository, fetches each bookmarked article and
 * shows them in a MudCarousel with one ContentContainer per article. On initialization the route
 * id picks the starting article, falling back to the first one, and its position becomes the
 * carousel's starting index. The carousel is built once into a RenderFragment after loading, and
 * the carousel's index changes keep the selected article in step. GotoHome asks for a flyout menu
 * refresh before going to the home page.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.RefreshServices.Interfaces;
using TalsaFen.Core.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace TalsaFen.Client.Pages
{
    public partial class BookmarkCarousal
    {
        private List<BookMark> bookmarkItems = new List<BookMark>();
        /// <summary>
        /// Articles resolved from the bookmarks, in bookmark order; the carousel items and
        /// selectedIndex both index into this list.
        /// </summary>
        private List<Article> bookmarkArticle = new List<Article>();
        private bool EnableSwipeGesture;
        /// <summary>
        /// Zero-based position in bookmarkArticle; it stays 0 when no id is given, which matches
        /// the first article.
        /// </summary>
        private int selectedIndex;
        private Article selectedArticle = new Article();

        [Parameter]
        public string ArtileId { get; set; }

        public RenderFragment RenderFragment { get; set; }

        [Inject]
        private IAptabaseAnalyticsService _aptabaseAnalyticsService { get; set; }

        [Inject]
        private IRefreshFlyoutMenuService _refreshFlyoutMenuService { get; set; }

        [Inject]
        private NavigationManager _navigationManager { get; set; }

        [Inject]
        private IContentRepository _contentRepository { get; set; }

        protected override async Task OnInitializedAsync()
        {
            this.bookmarkItems = await this._contentRepository.GetAllBookmarks();

            // The null-conditional check treats a null result from the repository the same as an
            // empty list.
            if (bookmarkItems?.Count > 0)
            {
                // Articles are fetched one at a time in bookmark order; bookmarks whose lookup
                // returns null are skipped, so indices follow the resolved articles, not the
                // bookmarks.
                foreach (var item in bookmarkItems)
                {
                    var bookmarkedArticle = await this._contentRepository.GetArticleByIdAsync(item.ArticleId)!;

                    if (bookmarkedArticle != null)
                    {
                        this.bookmarkArticle.Add(bookmarkedArticle);
                    }
                }

                if (bookmarkArticle != null && bookmarkArticle.Count() > 0)
                {
                    if (string.IsNullOrEmpty(ArtileId))
                    {
                        selectedArticle = this.bookmarkArticle.FirstOrDefault()!;
                    }
                    else
                    {
                        // If no bookmarked article has this id, the first one is selected.
                        selectedArticle = this.bookmarkArticle.FirstOrDefault(x => x.Id == ArtileId) ?? this.bookmarkArticle.First();
                        // Example: with articles A, B and C and the id of B, selectedIndex becomes
                        // 1.
                        selectedIndex = this.bookmarkArticle.IndexOf(selectedArticle);
                    }

                    // Swiping is only enabled when there are two or more articles.
                    EnableSwipeGesture = bookmarkArticle.Count > 1;
                }

                // The carousel is still built when no article resolved, giving an empty carousel.
                this.BuildCarouselItems();
            }
        }

        private async Task HandleSelectedIndexChanged(int newIndex)
        {
            selectedIndex = newIndex;
            // The carousel's index maps straight into bookmarkArticle because the items were added
            // in that list's order.
            selectedArticle = bookmarkArticle[selectedIndex];
        }

        private async Task GotoHome()
        {
            this._refreshFlyoutMenuService.CallRequestRefresh();
            _navigationManager.NavigateTo("home");
        }

        public void BuildCarouselItems()
        {
            // The fragment reads selectedIndex, EnableSwipeGesture and bookmarkArticle from the
            // fields each time it renders, not when it is built.
            RenderFragment += new RenderFragment(builder =>
            {
                builder.OpenComponent<MudCarousel<object>>(0);
                builder.AddAttribute(1, "SelectedIndex", selectedIndex);
                builder.AddAttribute(4, "SelectedIndexChanged", EventCallback.Factory.Create<int>(this, HandleSelectedIndexChanged));
                builder.AddAttribute(5, "EnableSwipeGesture", EnableSwipeGesture);
                builder.AddAttribute(6, "AutoCycle", false);
                builder.AddAttribute(7, "ShowArrows", false);
                builder.AddAttribute(8, "ShowBullets", false);
                builder.AddAttribute(9, "style", "height: 100%");
                builder.AddAttribute(10, "ChildContent", (RenderFragment)(contentBuilder =>
                {
                    foreach (var item in bookmarkArticle)
                    {
                        contentBuilder.OpenComponent<MudCarouselItem>(11);
                        contentBuilder.AddAttribute(12, "Transition", MudBlazor.Transition.Slide);
                        contentBuilder.AddAttribute(13, "Color", MudBlazor.Color.Transparent);
                        contentBuilder.AddAttribute(14, "ChildContent", (RenderFragment)(contentChildBuilder =>
                        {
                            contentChildBuilder.OpenComponent<TalsaFen.Client.Pages.Components.ContentContainer>(15);
                            // Each item gets the article and its id as the section id, and the
                            // flag tells ContentContainer it is shown inside this carousel.
                            contentChildBuilder.AddAttribute(5, "ContentItem", item);
                            contentChildBuilder.AddAttribute(6, "SectionId", item.Id);
                            contentChildBuilder.AddAttribute(7, "IsBookmarkCarousal", true);
                            contentChildBuilder.CloseComponent();
                        }));
                        contentBuilder.CloseComponent();
                    }
                }));
                builder.CloseComponent();
            });

            // Asks Blazor to render again so the newly assigned fragment appears.
            this.StateHasChanged();
        }
    }
}
