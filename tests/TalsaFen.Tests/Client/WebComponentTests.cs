using System.Text.Json;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using TalsaFen.Client.Pages;
using TalsaFen.Client.Pages.Components;
using TalsaFen.Client.Shared;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.RefreshServices.Interfaces;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Tests.Client;

/// <summary>
/// The browser front end as examples/WebReader runs it: the publication's structure installed, then
/// issue-based content (issues download when opened).
/// </summary>
public class WebComponentTests(HubFixture hub) : AppTest(hub, ("ContentType", "StructureBased"))
{
    const string Spring = "1a000000-0000-4000-8000-000000000001";
    static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

    async Task InstallStructure()
    {
        await InstallContent();
        Get<IConfiguration>()["ContentType"] = "Issue";
    }

    [Fact]
    public async Task HomeShowsTheIssueCoversOfAllPublications()
    {
        await InstallStructure();
        var widgets = await Get<IContentRepository>().GetAllWidgetsList();

        var home = Render<WebWidgetContainer>(p => p.Add(c => c.Widgets, widgets));

        home.WaitForAssertion(() => Assert.Equal(["Summer 2025", "Spring 2025"], home.FindAll(".widget-text-container-lc-one h4:not(.article-summary-one), .widget-text-container-lc h4").Select(h => h.TextContent)), Wait);
        home.WaitForAssertion(() => Assert.Contains(JSInterop.Invocations, i => i.Identifier == "registerLazyLoad"));
    }

    [Fact]
    public async Task AnIssueCoverDownloadsTheIssueAndListsItsSectionsAndArticles()
    {
        await InstallStructure();
        Assert.Empty(await Get<IContentRepository>().GetAllChildArticlesAsync("2b000000-0000-4000-8000-000000000001"));

        var cover = Render<WebIssueCoverPage>(p => p.Add(c => c.ArticleId, Spring));

        cover.WaitForAssertion(() => Assert.Equal(["Research", "Practice"], cover.FindAll(".flyout-menu-panel p").Select(p => p.TextContent)), Wait);
        cover.FindAll(".flyout-menu-panel")[0].Click();
        cover.WaitForAssertion(() => Assert.Contains("Heart Rhythm Monitors at Home", cover.Find(".flyout-submenu-body-article").TextContent), Wait);
    }

    [Fact]
    public async Task TheFlyoutListsThePublicationsAndTheirIssues()
    {
        await InstallStructure();

        var flyout = Render<WebFlyoutMenu>();
        flyout.WaitForAssertion(() => Assert.Equal(["Coastal Medicine Review", "Field Notes Digest"], flyout.FindAll(".flyout-menu-body h4").Select(h => h.TextContent)), Wait);
        flyout.FindAll(".flyout-menu-body .flyout-menu-panel-header")[0].Click();

        flyout.WaitForAssertion(() => Assert.Equal(["Summer 2025", "Spring 2025"], flyout.FindAll(".flyout-menu-body-panel.active .flyout-menu-issue-name").Select(p => p.TextContent)), Wait);
    }

    [Fact]
    public async Task SearchFindsDownloadedArticlesAndAsksTheArchive()
    {
        await InstallStructure();
        await Get<IContentService>().GetDownloadIssue(Spring);
        var search = Render<WebSearchPage>(p => p.Add(c => c.Active, "active"));

        search.Find(".searchbox").Input("sleep");
        search.Find(".searchbtn").Click();
        search.WaitForAssertion(() => Assert.Contains("1 Results for \"sleep\"", search.Markup), Wait);
        Assert.Contains("Sleep and Recovery After Surgery", search.Markup);

        search.Find(".search-switch input").Change(true);
        search.Find(".searchbox").Input("How long is the heart patch worn?");
        search.Find(".searchbtn").Click();
        search.WaitForAssertion(() => Assert.Contains("Heart Rhythm Monitors at Home", search.Markup), Wait);
    }

    [Fact]
    public async Task ZoomStoresTheTextSizeAndZoomsTheShownArticle()
    {
        await InstallStructure();
        var zoom = Render<ZoomControl>(p => p.Add(c => c.Active, "active"));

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
        article.Content = "<p>A figure</p><img alt=\"no source\"><img src=\"images/ecg-strip.png\">";

        var view = Render<WebContentContainer>(p => p.Add(c => c.ContentItem, article));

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

        frame.WaitForAssertion(() => Assert.Equal(HubFixture.Domain + page, frame.Find("iframe").GetAttribute("src")), Wait);
    }

    [Fact]
    public async Task FaqsEndWithTheFooterLinks()
    {
        await InstallStructure();

        var faqs = Render<WebFAQsPage>();

        faqs.WaitForAssertion(() => Assert.Contains("Copyright © " + DateTime.Now.Year, faqs.Markup), Wait);
        Assert.Contains("Q: Can I print the pages?", faqs.Markup);
        Assert.Equal(["contact-us", "faqs"], faqs.FindAll(".footer-links a").Select(a => a.GetAttribute("href")));
    }

    [Fact]
    public async Task TheHeaderOffersLoginUntilAWebUserIsStored()
    {
        await InstallStructure();
        var header = Render<WebHeader>();
        header.WaitForAssertion(() => Assert.Contains(header.FindAll(".header-button"), b => b.TextContent == "Login"), Wait);

        LocalStorage["LoggedInUser"] = JsonSerializer.Serialize(new AppUser { Id = "u-1001", IsAuthorized = true });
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
        Assert.False(LocalStorage.ContainsKey("LoggedInUser"));

        login.Find("input[placeholder=Password]").Change("harbor-light-7");
        login.Find("button.login-button").Click();

        await Eventually(() => Assert.EndsWith("/SelectionDetails/" + Spring, Get<NavigationManager>().Uri));
        Assert.True(JsonSerializer.Deserialize<AppUser>(LocalStorage["LoggedInUser"]).IsAuthorized);
    }
}
