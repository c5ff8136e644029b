/*
 * Reads through the sample publication's issue: the section list, the article carousel on stream,
 * issue-based and issue routes, and the article view with its theme, zoom, references and links.
 * It also covers the gallery, sharing and offline images. The constants name the issue, its
 * sections and its articles, and the routes built from them follow the shapes the assertions spell
 * out. Effects are read from NavigationManager, recorded analytics events, JS interop invocations,
 * the platform stubs and the repository. Several tests edit stored rows with SQL before rendering,
 * to reach cases the sample content lacks.
 */
using System.Globalization;
using Bunit;
using CommunityToolkit.Mvvm.Messaging;
using MauiLinux;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Maui.Networking;
using MudBlazor;
using TalsaFen.Client.Pages;
using TalsaFen.Client.Pages.Components;
using TalsaFen.Client.Shared;
using TalsaFen.Core.Models.AppStructure;
using TalsaFen.Core.Services.Interfaces;
using Carousel = ClientApp.Pages.ContentCarouselPage;
using Gallery = ClientApp.Pages.GalleryCarouselPage;

namespace TalsaFen.Tests.Client;

/// <summary>Sections, the article carousel, the article view and the gallery on the sample publication.</summary>
public class ReadingTests(HubFixture hub) : AppTest(hub, ("ShowFlyoutMenu", "false"))
{
    /// <summary>
    /// Heart and Sleep sit in Research and Clinic sits in Practice. The issue walks its articles in
    /// the order Heart, Sleep, Clinic, Hygiene.
    /// </summary>
    const string Spring = "1a000000-0000-4000-8000-000000000001", Research = "2b000000-0000-4000-8000-000000000001",
        Heart = "3c000000-0000-4000-8000-000000000001", Sleep = "3c000000-0000-4000-8000-000000000002",
        Clinic = "3c000000-0000-4000-8000-000000000003", Hygiene = "3c000000-0000-4000-8000-000000000004", Practice = "2b000000-0000-4000-8000-000000000002";
    static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Current address, read fresh on every access.
    /// </summary>
    string Uri => Get<NavigationManager>().Uri;

    /// <summary>
    /// Opens a stored article in ContentContainer under the Spring issue, optionally with a search
    /// term, and returns once its body has rendered.
    /// </summary>
    async Task<IRenderedComponent<ContentContainer>> Article(string id, string searched = null)
    {
        await InstallContent();
        var article = await Get<IContentRepository>().GetArticleByIdAsync(id);
        var view = Render<ContentContainer>(p => p.Add(c => c.ContentItem, article).Add(c => c.SectionId, Spring).Add(c => c.SearchedText, searched));
        view.WaitForAssertion(() => Assert.Contains("subcontent", view.Markup), Wait);
        return view;
    }

    [Fact]
    public async Task SectionDetailsListsTheSectionsInTheirColoursAndOpensAnArticle()
    {
        await InstallContent();
        // ArticleId takes the issue id here, and the page lists that issue's sections.
        var page = Render<SectionDetailsPage>(p => p.Add(s => s.ArticleId, Spring));
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll(".flyout-menu-panel").Count), Wait);

        var sections = page.FindAll(".flyout-menu-panel");
        // Sections keep their stored order, each with its own background colour from the
        // configured list.
        Assert.Equal(["Research", "Practice"], sections.Select(s => s.TextContent.Trim()));
        Assert.Contains("#e8eef7", sections[0].GetAttribute("style"));
        Assert.Contains("#f7efe4", sections[1].GetAttribute("style"));
        sections[0].Click();
        page.WaitForAssertion(() => Assert.Equal(["Heart Rhythm Monitors at Home", "Sleep and Recovery After Surgery"], page.FindAll(".flyout-menu-content p").Select(a => a.TextContent)), Wait);
        page.FindAll(".flyout-menu-content a")[1].Click();
        // The second Research link routes to /content-carousel/Issue/{Sleep}/{Research}/{Spring}:
        // article, then section, then issue.
        page.WaitForAssertion(() => Assert.EndsWith($"/content-carousel/Issue/{Sleep}/{Research}/{Spring}", Uri), Wait);
    }

    [Fact]
    public async Task SectionDetailsRepeatsTheColoursAndFallsBackToTheIssueCover()
    {
        await InstallContent();
        // With only one colour configured, every section reuses it.
        Get<IConfiguration>()["SectionItemBgColors"] = "#e8eef7";
        // The issue folder's own image has no location.
        var repository = Get<IContentRepository>();
        // An image row with an empty location leaves the issue's own image unusable, so the page
        // must fall back to the cover file.
        await repository.ExecuteSQLCommandAsync("INSERT INTO Image (Id, ParentId, Location) VALUES ('no-location', 'none', '')");
        await repository.ExecuteSQLCommandAsync($"UPDATE Folder SET ImageId = 'no-location' WHERE Id = '{Spring}'");

        var page = Render<SectionDetailsPage>(p => p.Add(s => s.ArticleId, Spring));

        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll(".flyout-menu-panel").Count), Wait);
        Assert.All(page.FindAll(".flyout-menu-panel"), s => Assert.Contains("#e8eef7", s.GetAttribute("style")));
        Assert.EndsWith("images/cover-spring.png", page.Find(".section-cover-image").GetAttribute("src"));
    }

    [Fact]
    public async Task AFailedSectionDownloadIsTriedAgainOnTheNextVisit()
    {
        await InstallContent();
        var repository = Get<IContentRepository>();
        // Domain is changed so that the section download cannot reach the hub.
        Get<IConfiguration>()["Domain"] = "http://127.0.0.1:1/";
        Render<SectionDetailsPage>(p => p.Add(s => s.ArticleId, Spring));
        // The open_template event is awaited so the failed attempt has run. The folder must then
        // still be marked not downloaded.
        await Eventually(() => Assert.Contains(Analytics.Events, e => e.Name == "open_template"));
        Assert.False((await repository.CheckFolderAvailableAsync(Spring)).IsDownloaded);

        // With the hub domain restored, a fresh visit retries the download and the folder ends up
        // downloaded.
        Get<IConfiguration>()["Domain"] = HubFixture.Domain;
        var page = Render<SectionDetailsPage>(p => p.Add(s => s.ArticleId, Spring));

        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll(".flyout-menu-panel").Count), Wait);
        await Eventually(async () => Assert.True((await repository.CheckFolderAvailableAsync(Spring)).IsDownloaded));
    }

    [Fact]
    public async Task CarouselSwipesThroughTheWidgetsArticlesAndTheHeaderFollows()
    {
        await InstallContent();
        var header = Render<HeaderStatic>();
        // A StreamBased carousel takes a widget id and the starting article. The header shows the
        // section of the article on screen.
        var page = Render<Carousel>(p => p.Add(c => c.ContentType, "StreamBased").Add(c => c.WidgetId, "4d000000-0000-4000-8000-000000000003").Add(c => c.Id, Heart));
        page.WaitForAssertion(() => Assert.Contains("Adhesive patch monitors", page.Markup), Wait);
        header.WaitForAssertion(() => Assert.Equal("Research", header.Find(".header-text").TextContent), Wait);
        // Find throws when nothing matches, so this line asserts that the bookmark button is
        // shown.
        header.Find(".bookmark-img");

        // Next moves from Heart in Research to Clinic in Practice, and the header title changes
        // with it.
        await page.InvokeAsync(() => page.FindComponent<MudCarousel<object>>().Instance.Next());

        page.WaitForAssertion(() => Assert.Contains("The median wait", page.Markup), Wait);
        header.WaitForAssertion(() => Assert.Equal("Practice", header.Find(".header-text").TextContent), Wait);
        header.Find(".bookmark-img").Click();
        await Eventually(() => Assert.EndsWith($"/editBookmark/{Clinic}/{Practice}/{Practice}/True", Uri));
        header.Find(".back-button").Click();
        await Eventually(() => Assert.EndsWith("/home", Uri));
    }

    [Fact]
    public async Task IssueRoutesWalkTheIssueSectionBySectionFromTheChosenArticle()
    {
        await InstallContent();
        // IssueBased with only the issue id starts at the first article and walks Heart, Sleep,
        // Clinic, Hygiene across both sections.
        var page = Render<Carousel>(p => p.Add(c => c.ContentType, "IssueBased").Add(c => c.Id, Spring));
        var carousel = page.WaitForComponent<MudCarousel<object>>(Wait);
        foreach (var id in new[] { Heart, Sleep, Clinic, Hygiene })
        {
            // Each article id must appear in the shared CurrentUri before Next is pressed again.
            page.WaitForAssertion(() => Assert.Contains(id, Get<GlobalModel>().CurrentUri), Wait);
            await page.InvokeAsync(() => carousel.Instance.Next());
        }

        // Re-rendering the same component with an Issue route for Clinic under Practice must show
        // Clinic's text.
        page.Render(p => p.Add(c => c.ContentType, "Issue").Add(c => c.ArticleId, Clinic).Add(c => c.ParentId, "2b000000-0000-4000-8000-000000000002"));
        page.WaitForAssertion(() => Assert.Contains("The median wait", page.Markup), Wait);
    }

    [Fact]
    public async Task EachSlideShowsItsOwnArticleAndAnIssueWithoutTheArticleOpensAtItsFirst()
    {
        await InstallContent();
        // Neither a missing article id nor one outside the issue stops the issue opening. Both
        // start at index 0 on Heart.
        foreach (var articleId in new[] { null, "not-in-the-issue" })
        {
            var page = Render<Carousel>(p => p.Add(c => c.ContentType, "Issue").Add(c => c.ArticleId, articleId).Add(c => c.Id, Spring));
            var carousel = page.WaitForComponent<MudCarousel<object>>(Wait);
            // Only the slide on screen holds a ContentContainer, so the list holds Heart alone.
            page.WaitForAssertion(() => Assert.Equal([Heart], page.FindComponents<ContentContainer>().Select(c => c.Instance.ContentItem.Id)), Wait);
            var inner = page.FindComponent<TalsaFen.Client.Pages.ContentCarouselPage>().Instance;
            Assert.Equal((0, Heart), (inner.SelectedIndex, inner.SelectedArticle.Id));
        }
        // Each opening records one open_issue. The delay gives a stray open_article time to be
        // recorded before asserting that there is none.
        await Eventually(() => Assert.Equal(2, Analytics.Events.Count(e => e.Name == "open_issue")));
        await Task.Delay(500);
        Assert.DoesNotContain(Analytics.Events, e => e.Name == "open_article");

        var sleep = Render<Carousel>(p => p.Add(c => c.ContentType, "Issue").Add(c => c.ArticleId, Sleep).Add(c => c.Id, Spring));
        var mud = sleep.WaitForComponent<MudCarousel<object>>(Wait);
        sleep.WaitForAssertion(() => Assert.Equal([Sleep], sleep.FindComponents<ContentContainer>().Select(c => c.Instance.ContentItem.Id)), Wait);
        await sleep.InvokeAsync(() => mud.Instance.Next());
        // Slides already visited keep their content, so after Next both Sleep and Clinic have
        // containers.
        sleep.WaitForAssertion(() => Assert.Equal([Sleep, Clinic], sleep.FindComponents<ContentContainer>().Select(c => c.Instance.ContentItem.Id)), Wait);
    }

    [Fact]
    public async Task ARefreshWhileTheCarouselIsOpenReloadsItOnce()
    {
        await InstallContent();
        var page = Render<Carousel>(p => p.Add(c => c.ContentType, "Issue").Add(c => c.ArticleId, Sleep).Add(c => c.Id, Spring));
        // Opening at Sleep still builds all four slides of the issue.
        page.WaitForAssertion(() => Assert.Equal(4, page.FindComponents<MudCarouselItem>().Count), Wait);
        await Eventually(() => Assert.Single(Analytics.Events, e => e.Name == "open_issue"));

        // The content service's refresh callback reloads the issue once, which records a second
        // open_issue.
        Get<IContentService>().CallBackRefreshContentAfterUpdateContent(true);
        await Eventually(() => Assert.Equal(2, Analytics.Events.Count(e => e.Name == "open_issue")));
        // The RefreshIssueContent message reloads it once more, which records a third.
        WeakReferenceMessenger.Default.Send("RefreshIssueContent");

        await Eventually(() => Assert.Equal(3, Analytics.Events.Count(e => e.Name == "open_issue")));
        // After both reloads there is still one carousel with four slides, and only the Sleep
        // slide is rendered.
        page.WaitForAssertion(() => Assert.Single(page.FindComponents<MudCarousel<object>>()), Wait);
        Assert.Equal(4, page.FindComponents<MudCarouselItem>().Count);
        Assert.Equal([Sleep], page.FindComponents<ContentContainer>().Select(c => c.Instance.ContentItem.Id));
    }

    [Fact]
    public async Task ArticleShowsWithItsThemeTheChosenTextSizeAndTheSearchedTerm()
    {
        // The highlight script is stubbed to return marked text, so a rendered mark shows the page
        // uses the script's result. Its arguments are checked afterwards.
        JSInterop.Setup<string>("highlightBodyContent", _ => true).SetResult("<p>after <mark class=\"search-highlight\">surgery</mark></p>");
        await InstallContent();
        await Get<IContentRepository>().SetSettingsForKeyAsync("TextSize", "1.25");
        var article = await Get<IContentRepository>().GetArticleByIdAsync(Sleep);
        var view = Render<ContentContainer>(p => p.Add(c => c.ContentItem, article).Add(c => c.SearchedText, "surgery"));

        view.WaitForAssertion(() => view.Find("mark.search-highlight"), Wait);
        var highlight = JSInterop.Invocations["highlightBodyContent"].Single().Arguments;
        // Argument 0 is the article HTML, with the theme's font and the body wrapped in a
        // subcontent div. Argument 1 is the search term.
        Assert.Contains("font-family: Georgia, serif", (string)highlight[0]);
        Assert.Contains("<div class=\"subcontent\"><p>Patients who slept", (string)highlight[0]);
        Assert.Equal("surgery", highlight[1]);
        // A stored TextSize of 1.25 is applied by setting the zoom CSS variable through eval.
        Assert.Contains(JSInterop.Invocations["eval"], i => ((string)i.Arguments[0]).Contains("'--app-article-zoom-factor', '1.25'"));
    }

    [Fact]
    public async Task AReferenceOpensItsPopupAndCopiesItsPlainText()
    {
        var view = await Article(Sleep);
        // The fragment names the reference, so localReference_ref2 opens the popup for reference
        // two.
        view.InvokeAsync(() => view.Instance.OpenSpecialLinks("http://127.0.0.1/x#localReference_ref2"));
        view.WaitForAssertion(() => Assert.StartsWith("2. Lindqvist A", view.Find(".reference-popup-content").TextContent), Wait);

        // The first popup button copies the reference as plain text, without markup.
        view.FindAll(".reference-popup-buttons button")[0].Click();
        await Eventually(() => Assert.True(LinuxEssentials.Clipboard.HasText));
        Assert.Equal("2. Lindqvist A, Moreau P. Quiet hours on surgical wards: a before and after study. Nursing Practice 2023;8:113-119.",
            await LinuxEssentials.Clipboard.GetTextAsync());
        view.FindAll(".reference-popup-buttons button")[1].Click();
        // The second button closes the popup.
        Assert.Empty(view.FindAll(".reference-popup"));
    }

    [Fact]
    public async Task OutsideLinksOpenInTheBrowserAndImagesOpenTheGallery()
    {
        var view = await Article(Heart);
        // A link leading outside the app goes to the launcher stub.
        view.InvokeAsync(() => view.Instance.OpenSpecialLinks("https://guidelines.example.org/palpitations"));
        view.WaitForAssertion(() => Assert.Contains("launcher: https://guidelines.example.org/palpitations", LinuxEssentials.Opened), Wait);
        // Relative image paths in the article are joined to the hub domain.
        Assert.Contains(HubFixture.Domain + "images/heart-monitor.png", view.Markup);

        view.Find("#input_file").Click();
        // The gallery route carries the bookmark flag, the article, the section and the issue.
        await Eventually(() => Assert.EndsWith($"/Gallery-Carousel/False/{Heart}/{Research}/{Spring}", Uri));
    }

    [Fact]
    public async Task GalleryShowsTheArticlesImagesAndClosesBackToTheArticle()
    {
        await InstallContent();
        var page = Render<Gallery>(p => p.Add(g => g.IsBookmarkCarousal, "False").Add(g => g.ArticleId, Heart).Add(g => g.ParentId, Research).Add(g => g.SectionId, Spring));

        page.WaitForAssertion(() => Assert.Equal([HubFixture.Domain + "images/heart-monitor.png", HubFixture.Domain + "images/ecg-strip.png"],
            page.FindAll(".gallery-carousel-image").Select(i => i.GetAttribute("src"))), Wait);
        // hammerIt is called once per gallery image, which is twice here.
        page.WaitForAssertion(() => Assert.Equal(2, JSInterop.Invocations["hammerIt"].Count), Wait);
        page.Find(".close-section").Click();
        // Closing returns to the article's Issue route.
        await Eventually(() => Assert.EndsWith($"/content-carousel/Issue/{Heart}/{Research}/{Spring}", Uri));
    }

    [Fact]
    public async Task OfflineTheGalleryShowsTheCopiesSavedWhenTheIssueWasDownloaded()
    {
        await InstallContent();
        // Downloading the issue saves copies of its images under DataDirectory, named by file.
        await Get<IContentService>().GetDownloadIssue(Spring);
        var copy = Path.Combine(DataDirectory, "ecg-strip.png");
        await Eventually(() => Assert.True(File.Exists(copy)));
        // With network access set to none, the gallery must use the saved copy.
        LinuxEssentials.Connectivity.NetworkAccess = NetworkAccess.None;

        var page = Render<TalsaFen.Client.Pages.GalleryCarouselPage>(p => p.Add(g => g.ArticleId, Heart));

        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll(".gallery-carousel-image").Count), Wait);
        // The saved file is embedded as a base64 PNG data URI built from its bytes.
        Assert.Contains("data:image/png;base64," + Convert.ToBase64String(File.ReadAllBytes(copy)), page.Markup);
    }

    [Fact]
    public async Task GalleryKeepsImagesWithoutIdsAndOpensAtTheRequestedOne()
    {
        await InstallContent();
        // The article gets an image with an id, a preview image inside a preview-image-container
        // paragraph, and two more images without ids.
        await Get<IContentRepository>().ExecuteSQLCommandAsync("UPDATE ArticleHtml SET Content = '<img id=\"ecg\" src=\"images/ecg-strip.png\"><p class=\"preview-image-container\"><img src=\"images/heart-monitor.png\">The patch</p>" +
            $"<img src=\"images/a.png\"><img src=\"images/b.png\">' WHERE Id = '{Heart}'");
        foreach (var (imageId, slide) in new[] { ("ecg", 1), (null, 0) })
        {
            var page = Render<TalsaFen.Client.Pages.GalleryCarouselPage>(p => p.Add(g => g.ArticleId, Heart).Add(g => g.ImageId, imageId));
            // The preview image comes first, then the others in document order: heart-monitor,
            // ecg-strip, a, b.
            page.WaitForAssertion(() => Assert.Equal(["heart-monitor.png", "ecg-strip.png", "a.png", "b.png"],
                page.FindAll(".gallery-carousel-image").Select(i => i.GetAttribute("src").Split('/').Last())), Wait);
            // ImageId "ecg" opens at slide 1, where ecg-strip now sits. No ImageId opens at slide
            // 0.
            Assert.Equal(slide, page.Instance.configurations.initialSlide);
        }
    }

    [Fact]
    public async Task AnArticleKeepsItsImagesZoomAndReferencesWhateverItLacksAndStopsReloadingOnceClosed()
    {
        // Under a German culture, 1.25 formats as "1,25", yet the eval below must still carry
        // "1.25".
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        await InstallContent();
        await Get<IContentRepository>().SetSettingsForKeyAsync("TextSize", "1.25");
        var article = await Get<IContentRepository>().GetArticleByIdAsync(Heart);
        // An image with no src must not stop the other image from showing with its address joined
        // to the hub domain.
        article.Content = "<p>A figure</p><img alt=\"no source\"><img src=\"images/ecg-strip.png\">";
        var view = Render<ContentContainer>(p => p.Add(c => c.ContentItem, article));
        view.WaitForAssertion(() => Assert.Contains($"src=\"{HubFixture.Domain}images/ecg-strip.png\"", view.Markup), Wait);
        Assert.Contains(JSInterop.Invocations["eval"], i => ((string)i.Arguments[0]).Contains("'--app-article-zoom-factor', '1.25'"));

        await view.InvokeAsync(() => view.Instance.OpenSpecialLinks("http://127.0.0.1/x#localReference_ref1"));
        view.WaitForAssertion(() => view.Find(".reference-popup"), Wait);

        // Each load of the article calls attachTableSwipeProtection once, so the count tracks
        // loads: one on render, then one per refresh.
        int Loads() => JSInterop.Invocations["attachTableSwipeProtection"].Count;
        foreach (var loads in new[] { 2, 3 })
        {
            Get<IContentService>().CallBackRefreshContentAfterUpdateContent(true);
            await Eventually(() => Assert.Equal(loads, Loads()));
        }
        await DisposeComponentsAsync();
        // After the view is disposed, a refresh must not load it again, so the count stays at
        // three after half a second.
        Get<IContentService>().CallBackRefreshContentAfterUpdateContent(true);
        await Task.Delay(500);
        Assert.Equal(3, Loads());
    }

    [Fact]
    public async Task SharingSendsTheArticlesDoiLinkPassingOverACitationWithoutOne()
    {
        await InstallContent();
        // Two DOI spans are stored: the first holds a link, the second only text.
        await Get<IContentRepository>().ExecuteSQLCommandAsync("UPDATE ArticleHtml SET Content = '<p>Text</p><span class=\"highwire-cite-doi\"><a>https://doi.org/10.1/heart</a></span>" +
            $"<span class=\"highwire-cite-doi\">no link</span>' WHERE Id = '{Heart}'");
        var header = Render<HeaderStatic>();
        // UpdateBookmark makes Heart the current article, after which the header shows its share
        // button.
        Get<IContentService>().UpdateBookmark(Heart, Research, Spring, "Heart Rhythm Monitors at Home");

        header.WaitForAssertion(() => header.Find(".share-img"), Wait);
        header.Find(".share-img").Click();

        // The share record starts with the article title and ends with the link from the first DOI
        // span. The span without a link is passed over.
        await Eventually(() => Assert.Contains(LinuxEssentials.Opened, o => o.StartsWith("share: Heart Rhythm Monitors at Home") && o.EndsWith("| https://doi.org/10.1/heart")));
    }
}
