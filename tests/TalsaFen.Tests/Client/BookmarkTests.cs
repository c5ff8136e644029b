/*
 * Drives the bookmark header, edit, title, list and carousel pages through bUnit against the app's
 * own repository and services. Reaching a route is checked on NavigationManager.Uri, and the page
 * for that route is then rendered by the test itself with the route's values. Bookmark stores a
 * row for an article, and RenderEdit opens the edit page with the ids that row carries, so the
 * page finds it.
 */
using Bunit;
using ClientApp;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using TalsaFen.Client.Pages.Components;
using TalsaFen.Client.Shared;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.Services.Interfaces;
using Pages = ClientApp.Pages;

namespace TalsaFen.Tests.Client;

public class BookmarkTests(HubFixture hub) : AppTest(hub)
{
    const string Heart = "3c000000-0000-4000-8000-000000000001", Sleep = "3c000000-0000-4000-8000-000000000002";
    const string Section = "2b000000-0000-4000-8000-000000000001", Issue = "1a000000-0000-4000-8000-000000000001";

    IContentRepository Repository => Get<IContentRepository>();
    NavigationManager Navigation => Get<NavigationManager>();

    /// <summary>
    /// The row puts Section in ParentId and Issue in SectionId, the same pairing RenderEdit passes
    /// as IssueId and SectionId; the note holds two lines joined by |||.
    /// </summary>
    Task Bookmark(string articleId) => Repository.InsertBookmarksByArticleId(
        new BookMark { ArticleId = articleId, ArticleTitle = "Saved title", ParentId = Section, SectionId = Issue, Note = "first|||second" });

    IRenderedComponent<Pages.EditBookmarkPage> RenderEdit(string articleId, string fromArticle) => Render<Pages.EditBookmarkPage>(p => p
        .Add(c => c.ArticleId, articleId).Add(c => c.IssueId, Section).Add(c => c.SectionId, Issue).Add(c => c.FromArticle, fromArticle));

    [Fact]
    public async Task HeaderButtonBookmarksTheArticleAndShowsItFilled()
    {
        var header = Render<HeaderStatic>();
        // Once the content service is told of the open article, the header is expected to show one
        // bookmark icon, still the plain bookmark.svg since nothing is saved.
        Get<IContentService>().UpdateBookmark(Heart, Section, Issue, "Heart Rhythm Monitors at Home");
        header.WaitForState(() => header.FindAll("img.bookmark-img").Count == 1);
        Assert.EndsWith("bookmark.svg", header.Find("img.bookmark-img").GetAttribute("src"));

        header.Find("img.bookmark-img").Click();
        // The trailing True marks an edit started from an article, and the save below is then
        // expected to return to that article's carousel.
        await Eventually(() => Assert.EndsWith($"/editBookmark/{Heart}/{Section}/{Issue}/True", Navigation.Uri));
        var edit = RenderEdit(Heart, "True");
        edit.WaitForAssertion(() => Assert.Equal("Heart Rhythm Monitors at Home", edit.Find("input").GetAttribute("value")));
        edit.Find("button.save-bookmark").Click();

        await Eventually(() => Assert.EndsWith($"/content-carousel/Issue/{Heart}/{Section}/{Issue}", Navigation.Uri));
        Assert.Equal("Heart Rhythm Monitors at Home", (await Repository.GetBookmarksByArticleId(Heart)).ArticleTitle);
        // Repeating UpdateBookmark after the save is expected to turn the header icon into
        // bookmark-filled.svg.
        Get<IContentService>().UpdateBookmark(Heart, Section, Issue, "Heart Rhythm Monitors at Home");
        header.WaitForAssertion(() => Assert.EndsWith("bookmark-filled.svg", header.Find("img.bookmark-img").GetAttribute("src")));
    }

    [Fact]
    public async Task SavingFromAWidgetArticleReturnsToThatArticle()
    {
        await InstallContent();
        var header = Render<HeaderStatic>();
        // From a StreamBased carousel opened through a widget, the header picks up the article id
        // and uses Section for both ids in the edit route.
        Render<Pages.ContentCarouselPage>(p => p.Add(c => c.ContentType, "StreamBased").Add(c => c.WidgetId, "4d000000-0000-4000-8000-000000000003").Add(c => c.Id, Heart));
        header.WaitForAssertion(() => Assert.Equal(Heart, header.Instance.articleId));
        header.Find("img.bookmark-img").Click();
        await Eventually(() => Assert.EndsWith($"/editBookmark/{Heart}/{Section}/{Section}/True", Navigation.Uri));

        var edit = Render<Pages.EditBookmarkPage>(p => p.Add(c => c.ArticleId, Heart).Add(c => c.IssueId, Section).Add(c => c.SectionId, Section).Add(c => c.FromArticle, "True"));
        // The button reads Save because no bookmark exists yet; an existing one shows Update, as
        // the next test checks.
        edit.WaitForAssertion(() => Assert.Equal("Save", edit.Find("button.save-bookmark").TextContent));
        edit.Find("button.save-bookmark").Click();
        await Eventually(() => Assert.EndsWith($"/content-carousel/Issue/{Heart}/{Section}/{Section}", Navigation.Uri));
        // The back route is rendered as an Issue carousel on Heart, whose markup is expected to
        // hold text of that article from the installed content.
        var back = Render<Pages.ContentCarouselPage>(p => p.Add(c => c.ContentType, "Issue").Add(c => c.ArticleId, Heart).Add(c => c.ParentId, Section).Add(c => c.Id, Section));
        back.WaitForAssertion(() => Assert.Contains("Adhesive patch monitors", back.Markup));
    }

    [Fact]
    public async Task TitleAndNoteEditedThroughTheTitlePageAreSavedAndShownAgain()
    {
        await Bookmark(Heart);
        // Title and note go into local storage JSON-encoded, with the inner quotes, the same form
        // the list writes when a bookmark is opened.
        LocalStorage["BookmarkTitle"] = "\"Saved title\"";
        LocalStorage["BookmarkNote"] = "\"first|||second\"";
        Navigation.NavigateTo($"/editBookmark/{Heart}/{Section}/{Issue}/False");
        var edit = RenderEdit(Heart, "False");
        edit.WaitForAssertion(() => Assert.Equal("Update", edit.Find("button.save-bookmark").TextContent));
        // The stored note first|||second shows in the textarea as first and second on two lines,
        // so ||| acts as the line separator.
        Assert.Equal("first\nsecond", edit.Find("textarea").GetAttribute("value"));

        edit.FindAll("label")[0].Click();
        await Eventually(() => Assert.EndsWith("/editBookmarkTitle/Title/Saved%20title", Navigation.Uri));
        var title = Render<Pages.EditBookmarkTitlePage>(p => p.Add(c => c.EditType, "Title").Add(c => c.EditTypeText, "Saved title"));
        title.Find("textarea").Change("Renamed?");
        title.Find("button").Click();
        // Renamed? comes back escaped as Renamed%3F; left bare, the question mark would start a
        // query string and cut the title short.
        await Eventually(() => Assert.EndsWith("/editBookmark/Title/Renamed%3F", Navigation.Uri));
        // Rendering the edit page with only EditType and EditTypeText is expected to send it back
        // to the bookmark's full edit route, where the new title then shows.
        Render<Pages.EditBookmarkPage>(p => p.Add(c => c.EditType, "Title").Add(c => c.EditTypeText, "Renamed?"));
        await Eventually(() => Assert.EndsWith($"/editBookmark/{Heart}/{Section}/{Issue}/False", Navigation.Uri));

        edit = RenderEdit(Heart, "False");
        edit.WaitForAssertion(() => Assert.Equal("Renamed?", edit.Find("input").GetAttribute("value")));
        edit.Find("textarea").Change("new note");
        edit.Find("button.save-bookmark").Click();
        // With FromArticle False the save returns to the bookmark list rather than to an article.
        await Eventually(() => Assert.EndsWith("/bookmarks", Navigation.Uri));
        var saved = await Repository.GetBookmarksByArticleId(Heart);
        Assert.Equal(("Renamed?", "new note"), (saved.ArticleTitle, saved.Note));
    }

    [Fact]
    public async Task ListShowsEmptyStateThenOpensABookmarkAndGoesOnToTheCarousel()
    {
        await InstallContent();
        Assert.Contains("No bookmarks yet", Render<Pages.BookmarksPage>().Markup);
        await Bookmark(Heart);

        var list = Render<Pages.BookmarksPage>();
        list.WaitForAssertion(() => Assert.Contains("Saved title", list.Find(".bookmark-container").TextContent));
        // Opening a bookmark from the list writes its title, JSON-encoded, to local storage for
        // the edit page.
        list.Find(".bookmark-container").Click();
        await Eventually(() => Assert.EndsWith($"/editBookmark/{Heart}/{Section}/{Issue}/False", Navigation.Uri));
        Assert.Equal("\"Saved title\"", LocalStorage["BookmarkTitle"]);
        list.Find(".goto-article-text button").Click();
        await Eventually(() => Assert.EndsWith("/bookmarkcarousal", Navigation.Uri));
    }

    [Fact]
    public async Task CarouselSwipesThroughTheStoredBookmarkedArticles()
    {
        await InstallContent();
        await Bookmark(Heart);
        // not-downloaded names no installed article, so the carousel is expected to leave it out
        // and keep only Heart and Sleep.
        await Bookmark("not-downloaded");
        await Bookmark(Sleep);

        var carousel = Render<TalsaFen.Client.Pages.BookmarkCarousal>(p => p.Add(c => c.ArtileId, Sleep));
        carousel.WaitForState(() => carousel.FindComponents<MudCarouselItem>().Count == 2);
        var mud = carousel.FindComponent<MudCarousel<object>>();
        // Sleep was bookmarked after Heart, so it sits at index 1 of the two items.
        Assert.Equal(1, mud.Instance.SelectedIndex);
        // At first every rendered ContentContainer holds Sleep; only after Previous do the
        // containers hold Heart then Sleep in order.
        Assert.All(carousel.FindComponents<ContentContainer>(), c => Assert.Equal(Sleep, c.Instance.ContentItem.Id));

        await carousel.InvokeAsync(() => mud.Instance.Previous());
        carousel.WaitForAssertion(() => Assert.Equal([Heart, Sleep], carousel.FindComponents<ContentContainer>().Select(c => c.Instance.ContentItem.Id)));
    }

    [Fact]
    public async Task CarouselRouteIsRefusedWhileTheSubscriptionIsUnpaid()
    {
        // bunit's placeholder authorization gives way to the real one, with the policy AddAppServices registered.
        Services.RemoveAll<IAuthorizationService>();
        Services.AddAuthorizationCore();
        await InstallContent();
        await Bookmark(Heart);
        // The user is marked authorized and current, yet every carousel route is still expected to
        // be refused with the purchase message.
        await Repository.SaveUserInfo([new AppUser { Id = "u-1001", IsAuthorized = true, IsCurrentUser = true }]);

        foreach (var route in new[] { "/bookmarkcarousal", $"/bookmarkcarousal/{Heart}", $"/Bookmark/{Heart}" })
        {
            Navigation.NavigateTo(route);
            var main = Render<Main>();
            main.WaitForAssertion(() => Assert.Contains("please purchase subscription", main.Markup));
            // The refusal must also keep the carousel component from being created at all.
            Assert.Empty(main.FindComponents<TalsaFen.Client.Pages.BookmarkCarousal>());
        }
    }

    [Fact]
    public async Task CarouselOffersGoToIssueWhenNoBookmarkedArticleIsStored()
    {
        // No content is installed here, so the only bookmark points at an article that is not
        // stored.
        await Bookmark("not-downloaded");
        var carousel = Render<TalsaFen.Client.Pages.BookmarkCarousal>();

        // The click sits inside WaitForAssertion so it is retried until the button has rendered.
        carousel.WaitForAssertion(() => carousel.Find(".no-article-container button").Click());
        await Eventually(() => Assert.EndsWith("/home", Navigation.Uri));
    }

    [Fact]
    public void CarouselWithNoBookmarksAtAllOffersGoToIssue()
    {
        var carousel = Render<TalsaFen.Client.Pages.BookmarkCarousal>();

        carousel.WaitForAssertion(() => Assert.Equal("Go to Issue", carousel.Find(".no-article-container button").TextContent));
    }

    [Fact]
    public async Task CloseHeaderDeletesTheBookmarkOnlyWhenConfirmed()
    {
        Alerts.Install();
        await Bookmark(Heart);
        var edit = RenderEdit(Heart, "False");

        // The first confirmation is answered No, so the bookmark must survive.
        Alerts.Answers.Enqueue(false);
        edit.Find(".delete-bookmark").Click();
        await Eventually(() => Assert.Single(Alerts.Shown));
        Assert.NotNull(await Repository.GetAllBookmarks());

        // With no answer queued this time, the second click is expected to confirm and delete.
        edit.Find(".delete-bookmark").Click();
        await Eventually(() => Assert.EndsWith("/bookmarks", Navigation.Uri));
        Assert.StartsWith("Delete: ", Alerts.Shown[1]);
        // GetAllBookmarks gives null, not an empty list, once the last bookmark is gone.
        Assert.Null(await Repository.GetAllBookmarks());
    }
}
