/*
 * Tests the reader's web components: the home widgets, issue cover pages, flyout and menu, search
 * with its AI mode, zoom, article rendering, policy and FAQ pages, the header and web sign-in.
 * Most tests call InstallStructure first. It installs content while ContentType is StructureBased
 * and then switches to Issue, so an issue's articles exist only after a test opens or fetches that
 * issue. Two tests dispose every component and then raise the events those components had
 * subscribed to. They check that the closed components no longer react.
 */
using System.Text.Json;
using Bunit;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using TalsaFen.Client.Pages;
using TalsaFen.Client.Pages.Components;
using TalsaFen.Client.Shared;
using TalsaFen.Client.Shared.Components;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.Models.WeakReferenceMessenger;
using TalsaFen.Core.RefreshServices.Interfaces;
using TalsaFen.Core.Services.Logic;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Tests.Client;

/// <summary>
/// The browser front end as examples/WebReader runs it: the publication's structure installed, then
/// issue-based content (issues download when opened).
/// </summary>
public class WebComponentTests(HubFixture hub) : AppTest(hub, ("ContentType", "StructureBased"))
{
    /// <summary>
    /// These are ids shared by several tests: the Spring issue folder, the Main and Field
    /// publications, and two widgets that show one issue and two issues.
    /// </summary>
    const string Spring = "1a000000-0000-4000-8000-000000000001";
    const string Main = "0b5d6c1e-2f3a-4b4c-8d5e-6f7a8b9c0d01", Field = "0b5d6c1e-2f3a-4b4c-8d5e-6f7a8b9c0d02";
    const string OneIssue = "4d000000-0000-4000-8000-000000000008", TwoIssues = "4d000000-0000-4000-8000-000000000003";
    /// <summary>
    /// This wait is longer than the one in the sign-in tests, since many assertions here follow an
    /// issue download.
    /// </summary>
    static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

    async Task InstallStructure()
    {
        await InstallContent();
        // The switch must come after InstallContent, so installing runs as StructureBased and the
        // components then behave in Issue mode.
        Get<IConfiguration>()["ContentType"] = "Issue";
    }

    [Fact]
    public async Task HomeShowsTheIssueCoversOfAllPublications()
    {
        await InstallStructure();
        var widgets = await Get<IContentRepository>().GetAllWidgetsList();

        var home = Render<WebWidgetContainer>(p => p.Add(c => c.Widgets, widgets));

        // The selector takes headings from both the single-item and the multi-item layouts but
        // skips the one-item summary heading, so only issue titles are collected, in display
        // order.
        home.WaitForAssertion(() => Assert.Equal(["Summer 2025", "Spring 2025"], home.FindAll(".widget-text-container-lc-one h4:not(.article-summary-one), .widget-text-container-lc h4").Select(h => h.TextContent)), Wait);
        // The registerLazyLoad call shows the container set up its lazy loading.
        home.WaitForAssertion(() => Assert.Contains(JSInterop.Invocations, i => i.Identifier == "registerLazyLoad"));
    }

    [Fact]
    public async Task AnIssueCoverDownloadsTheIssueAndListsItsSectionsAndArticles()
    {
        await InstallStructure();
        // The section's articles are absent before the cover opens, so whatever the cover lists
        // must come from its own download.
        Assert.Empty(await Get<IContentRepository>().GetAllChildArticlesAsync("2b000000-0000-4000-8000-000000000001"));

        var cover = Render<WebIssueCoverPage>(p => p.Add(c => c.ArticleId, Spring));

        cover.WaitForAssertion(() => Assert.Equal(["Research", "Practice"], cover.FindAll(".flyout-menu-panel p").Select(p => p.TextContent)), Wait);
        // Clicking the first section panel opens its article list.
        cover.FindAll(".flyout-menu-panel")[0].Click();
        cover.WaitForAssertion(() => Assert.Contains("Heart Rhythm Monitors at Home", cover.Find(".flyout-submenu-body-article").TextContent), Wait);
    }

    [Fact]
    public async Task AnIssueCoverRepeatsTheColoursAndFallsBackToTheIssueImage()
    {
        await InstallStructure();
        // One configured colour must be applied to both section panels.
        Get<IConfiguration>()["SectionItemBgColors"] = "#e8eef7";
        // The issue folder's own image has no location.
        var repository = Get<IContentRepository>();
        await repository.ExecuteSQLCommandAsync("INSERT INTO Image (Id, ParentId, Location) VALUES ('no-location', 'none', '')");
        // Pointing the folder at that image sends the section image down the fallback path that is
        // checked at the end.
        await repository.ExecuteSQLCommandAsync($"UPDATE Folder SET ImageId = 'no-location' WHERE Id = '{Spring}'");

        var cover = Render<WebIssueCoverPage>(p => p.Add(c => c.ArticleId, Spring));

        cover.WaitForAssertion(() => Assert.Equal(2, cover.FindAll(".flyout-menu-panel").Count), Wait);
        Assert.All(cover.FindAll(".flyout-menu-panel"), s => Assert.Contains("#e8eef7", s.GetAttribute("style")));
        Assert.EndsWith("images/cover-spring.png", cover.Find(".section-image-container img").GetAttribute("src"));
    }

    [Fact]
    public async Task AnIssueCoverWhoseDownloadFailsIsNotMarkedDownloaded()
    {
        await InstallStructure();
        // Port 1 on loopback is the target, so the issue download cannot succeed.
        Get<IConfiguration>()["Domain"] = "http://127.0.0.1:1/";
        var loaded = new TaskCompletionSource();
        // The test waits on RefreshThumbNavRequested, raised when the cover finishes, instead of
        // on markup.
        Get<IRefreshWebHeaderService>().RefreshThumbNavRequested += _ => loaded.TrySetResult();

        Render<WebIssueCoverPage>(p => p.Add(c => c.ArticleId, Spring));

        await loaded.Task.WaitAsync(Wait);
        // A failed download must leave IsDownloaded false.
        Assert.False((await Get<IContentRepository>().CheckFolderAvailableAsync(Spring)).IsDownloaded);
    }

    [Fact]
    public async Task TheFlyoutListsThePublicationsAndTheirIssues()
    {
        await InstallStructure();

        var flyout = Render<WebFlyoutMenu>();
        flyout.WaitForAssertion(() => Assert.Equal(["Coastal Medicine Review", "Field Notes Digest"], flyout.FindAll(".flyout-menu-body h4").Select(h => h.TextContent)), Wait);
        // Clicking the first header opens that publication's panel, and the issue names are then
        // read from the active panel only.
        flyout.FindAll(".flyout-menu-body .flyout-menu-panel-header")[0].Click();

        flyout.WaitForAssertion(() => Assert.Equal(["Summer 2025", "Spring 2025"], flyout.FindAll(".flyout-menu-body-panel.active .flyout-menu-issue-name").Select(p => p.TextContent)), Wait);
    }

    [Fact]
    public async Task AClosedWebMenuNoLongerHearsOfDeletedDownloads()
    {
        await InstallStructure();
        await Get<IContentRepository>().UpdateFolderDownloadedAsync(Spring);
        var menu = Render<WebFlyoutMenuBody>(p => p.Add(c => c.PublicationId, "0b5d6c1e-2f3a-4b4c-8d5e-6f7a8b9c0d01"));
        menu.WaitForAssertion(() => Assert.Equal(2, menu.FindAll(".flyout-menu-issue-name").Count), Wait);

        // The instance is kept past disposal so its items can still be inspected.
        var closed = menu.Instance;
        await DisposeComponentsAsync();
        Get<IContentService>().UpdateDeleteDownloads(Spring);

        // The item staying marked as downloaded after UpdateDeleteDownloads shows the disposed
        // menu stopped listening.
        Assert.True(closed.items.Single(i => i.Id == Spring).IsDownloaded);
    }

    [Fact]
    public async Task SearchFindsDownloadedArticlesAndAsksTheArchive()
    {
        await InstallStructure();
        // The issue is fetched first so that local search has downloaded articles to find.
        await Get<IContentService>().GetDownloadIssue(Spring);
        var search = Render<WebSearchPage>(p => p.Add(c => c.Active, "active"));

        search.Find(".searchbox").Input("sleep");
        search.Find(".searchbtn").Click();
        search.WaitForAssertion(() => Assert.Contains("1 Results for \"sleep\"", search.Markup), Wait);
        Assert.Contains("Sleep and Recovery After Surgery", search.Markup);

        // The switch turns on AI mode, and the answer to the question names its source article.
        search.Find(".search-switch input").Change(true);
        search.Find(".searchbox").Input("How long is the heart patch worn?");
        search.Find(".searchbtn").Click();
        search.WaitForAssertion(() => Assert.Contains("Heart Rhythm Monitors at Home", search.Markup), Wait);
    }

    [Fact]
    public async Task AnAISearchAfterARefusedOneShowsItsAnswer()
    {
        await InstallStructure();
        var ai = Get<IAzureSearchService>();
        // The working client is saved, then a client built with the wrong key replaces it so that
        // the first query is refused with 401.
        var client = ai.OpenAIClient;
        Get<IConfiguration>()["AI-Search:Azure_OpenAI_API_Key"] = "wrong";
        ai.OpenAIClient = new AzureSearchService(Get<IConfiguration>()).OpenAIClient;
        var search = Render<WebSearchPage>(p => p.Add(c => c.Active, "active"));
        search.Find(".search-switch input").Change(true);
        search.Find(".searchbox").Input("sleep");
        search.Find(".searchbtn").Click();
        search.WaitForAssertion(() => Assert.Contains("Status: 401", search.Markup), Wait);

        // With the saved client restored, the second query succeeds, and the 401 text must be
        // gone, so the new answer replaces the earlier error.
        ai.OpenAIClient = client;
        search.Find(".searchbox").Input("How long is the heart patch worn?");
        search.Find(".searchbtn").Click();

        search.WaitForAssertion(() => Assert.Contains("Heart Rhythm Monitors at Home", search.Markup), Wait);
        Assert.DoesNotContain("Status: 401", search.Markup);
    }

    [Fact]
    public async Task TheMenuShowsTheSectionThatAMessageLoadsWithItsArticleSelected()
    {
        await InstallStructure();
        await Get<IContentService>().GetDownloadIssue(Spring);
        var menu = Render<WebMenuContent>(p => p.Add(c => c.Active, "active"));
        // A message sent before the menu registers with the messenger would be missed, so the test
        // waits for registration first.
        menu.WaitForAssertion(() => Assert.True(WeakReferenceMessenger.Default.IsRegistered<WeakReferenceMessage>(menu.Instance)), Wait);

        // The message asks for the section under Spring to open and for one article in it to be
        // selected.
        WeakReferenceMessenger.Default.Send(new WeakReferenceMessage(new WeakReferenceModel { OpenSubMenuPanel = true, NeedToLoadContainAgain = true,
            ParentId = "2b000000-0000-4000-8000-000000000001", SectionParentId = Spring, ArticalId = "3c000000-0000-4000-8000-000000000001" }));

        // The selected article's entry contains the .indicator element.
        menu.WaitForAssertion(() => Assert.Equal("Heart Rhythm Monitors at Home", menu.Find(".indicator").ParentElement.TextContent), Wait);
        Assert.Equal(["Research", "Practice"], menu.FindAll(".flyout-menu-panel p").Select(p => p.TextContent));
    }

    [Fact]
    public async Task ZoomStoresTheTextSizeAndZoomsTheShownArticle()
    {
        await InstallStructure();
        var zoom = Render<ZoomControl>(p => p.Add(c => c.Active, "active"));

        // The second option is 110 percent: setTextZoom receives 1.1, TextSize is stored as "1.1"
        // and the label shows 110.
        zoom.FindAll(".zoom-options button")[1].Click();

        zoom.WaitForAssertion(() => Assert.Contains(JSInterop.Invocations, i => i.Identifier == "setTextZoom" && (double)i.Arguments[0] == 1.1));
        Assert.Equal("1.1", await Get<IContentRepository>().GetSettingsForKeyAsync("TextSize"));
        Assert.Contains("110", zoom.Find(".zoom-options span").TextContent);
    }

    [Fact]
    public async Task AnArticleShowsWithAnImageThatHasNoSource()
    {
        await InstallStructure();
        await Get<IContentService>().GetDownloadIssue(Spring);
        var article = await Get<IContentRepository>().GetArticleByIdAsync("3c000000-0000-4000-8000-000000000001");
        // The content is changed in memory only, with one img lacking src and one img using a
        // relative src.
        article.Content = "<p>A figure</p><img alt=\"no source\"><img src=\"images/ecg-strip.png\">";

        var view = Render<WebContentContainer>(p => p.Add(c => c.ContentItem, article));

        // The relative src gets the hub domain as a prefix, while the image without a src is left
        // as written.
        view.WaitForAssertion(() => Assert.Contains($"src=\"{HubFixture.Domain}images/ecg-strip.png\"", view.Markup), Wait);
        Assert.Contains("<img alt=\"no source\">", view.Markup);
    }

    [Theory]
    [InlineData("True", "pages/privacy")]
    [InlineData("Terms", "pages/terms")]
    [InlineData("ContactSupport", "pages/contact")]
    public async Task PolicyPagesFrameTheHubsPages(string isPolicy, string page)
    {
        await InstallStructure();

        var frame = Render<WebPrivacyPolicyPage>(p => p.Add(c => c.IsPolicy, isPolicy));

        // IsPolicy picks the framed page: True gives privacy, Terms gives terms and ContactSupport
        // gives contact, each under the hub domain.
        frame.WaitForAssertion(() => Assert.Equal(HubFixture.Domain + page, frame.Find("iframe").GetAttribute("src")), Wait);
    }

    [Fact]
    public async Task FaqsEndWithTheFooterLinks()
    {
        await InstallStructure();

        var faqs = Render<WebFAQsPage>();

        faqs.WaitForAssertion(() => Assert.Contains("Copyright © " + DateTime.Now.Year, faqs.Markup), Wait);
        Assert.Contains("Q: Can I print the pages?", faqs.Markup);
        // The footer links are relative hrefs, in this order.
        Assert.Equal(["contact-us", "faqs"], faqs.FindAll(".footer-links a").Select(a => a.GetAttribute("href")));
    }

    [Fact]
    public async Task TheHeaderOffersLoginUntilAWebUserIsStored()
    {
        await InstallStructure();
        var header = Render<WebHeader>();
        header.WaitForAssertion(() => Assert.Contains(header.FindAll(".header-button"), b => b.TextContent == "Login"), Wait);

        LocalStorage["LoggedInUser"] = JsonSerializer.Serialize(new AppUser { Id = "u-1001", IsAuthorized = true });
        // Raising the refresh event makes the header re-check the stored web user, after which it
        // drops the Login button.
        Get<IRefreshWebHeaderService>().CallRefreshAuthValidationRequested();

        header.WaitForAssertion(() => Assert.DoesNotContain(header.FindAll(".header-button"), b => b.TextContent == "Login"), Wait);
    }

    [Fact]
    public async Task WebSignInRefusesAWrongPasswordThenStoresTheUserAndOpensTheIssue()
    {
        var login = Render<WebClientLogin>(p => p.Add(c => c.ArticleId, Spring));
        login.Find("input[placeholder=Username]").Change("dana");
        login.Find("input[placeholder=Password]").Change("harbor-light-8");
        login.Find("button.login-button").Click();
        login.WaitForAssertion(() => Assert.Contains("Invalid Credentials", login.Markup), Wait);
        // A refused sign-in stores nothing under LoggedInUser.
        Assert.False(LocalStorage.ContainsKey("LoggedInUser"));

        login.Find("input[placeholder=Password]").Change("harbor-light-7");
        login.Find("button.login-button").Click();

        // With an ArticleId given, a successful sign-in navigates to SelectionDetails for that
        // article.
        await Eventually(() => Assert.EndsWith("/SelectionDetails/" + Spring, Get<NavigationManager>().Uri));
        Assert.True(JsonSerializer.Deserialize<AppUser>(LocalStorage["LoggedInUser"]).IsAuthorized);
    }

    [Fact]
    public async Task EachIssueWidgetShowsItsOwnTakeOfIssues()
    {
        await InstallStructure();
        // PublicationId is set to Field, so both widgets draw from that publication, one showing a
        // single issue and the other showing two.
        Get<IConfiguration>()["PublicationId"] = Field;
        var all = await Get<IContentRepository>().GetAllWidgetsList();
        List<Widget> widgets = [all.Single(w => w.Id == OneIssue), all.Single(w => w.Id == TwoIssues)];

        var home = Render<WebWidgetContainer>(p => p.Add(c => c.Widgets, widgets));

        home.WaitForAssertion(() => Assert.Equal(["Summer 2025", "Summer 2025, Spring 2025"],
            home.FindComponents<WebLargeCollectionWidget>().Select(w => string.Join(", ", w.Instance.Items.Select(i => i.ArticleName)))), Wait);
    }

    [Fact]
    public async Task ALinkedWidgetPagesOnInItsLinkedPublication()
    {
        await InstallStructure();
        var widget = (await Get<IContentRepository>().GetAllWidgetsList()).Single(w => w.Id == OneIssue);
        // The widget is linked to Main while the container is given Field, so paging on takes its
        // next issue from Main.
        widget.LinkedPublicationId = Guid.Parse(Main);
        List<Widget> widgets = [widget];
        var home = Render<WebWidgetContainer>(p => p.Add(c => c.Widgets, widgets).Add(c => c.PublicationId, Guid.Parse(Field)));
        await Eventually(() => Assert.Contains(JSInterop.Invocations, i => i.Identifier == "registerLazyLoad"));
        var items = home.FindComponent<WebLargeCollectionWidget>().Instance.Items;
        // Items is held by reference, so the count taken here can be compared after paging adds to
        // it.
        var shown = items.Count;

        // InvokeAsync runs ShowComponent on the renderer's dispatcher.
        await home.InvokeAsync(home.Instance.ShowComponent);

        Assert.Equal(shown + 1, items.Count);
        Assert.Equal("Spring 2025", items.Last().ArticleName);
    }

    [Fact]
    public async Task ALeftHomePageIgnoresPublicationChangesAndReleasesItsLazyLoad()
    {
        await InstallStructure();
        var offered = false;
        // The handler records whether the page offered the publication option, which it does once
        // it has loaded.
        Get<IRefreshWebHeaderService>().RefreshAllPublocationOptionRequested += shown => offered = shown;
        var home = Render<WebTemplateCarouselPage>(p => p.Add(c => c.PublicationId, Guid.Parse(Main)));
        await Eventually(() => Assert.Contains(JSInterop.Invocations, i => i.Identifier == "registerLazyLoad"));
        await Eventually(() => Assert.True(offered));
        var page = home.Instance;
        // The lazy-load reference is the first argument of the last registerLazyLoad call.
        var lazyLoad = (DotNetObjectReference<WebWidgetContainer>)JSInterop.Invocations.Last(i => i.Identifier == "registerLazyLoad").Arguments[0];

        await DisposeComponentsAsync();
        Get<IContentService>().CallRefreshHomePageAfterPublicationChange(null);

        Assert.Equal(Guid.Parse(Main), page.PublicationId);
        // After disposal, the page keeps its PublicationId when a change is announced, and the
        // reference has been disposed, so reading Value throws.
        Assert.Throws<ObjectDisposedException>(() => lazyLoad.Value);
    }
}
