/*
 * Exercises the flyout menu through bUnit with authentication switched off: listing publications
 * and issues, tapping issues to download them one at a time, cancelling a queued tap, a queued
 * download that fails, issue rows built from articles, a menu disposed before a delete, opening a
 * stored issue's sections, refusing a download offline and deleting a download. Issue rows are
 * found by CSS class and their state read from icons: download.svg not downloaded, close.svg
 * queued, downloaded.png stored. SignedOutFlyoutTests keeps authentication on, and a download tap
 * there leads to sign-in.
 */
using AngleSharp.Dom;
using Bunit;
using MauiLinux;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Maui.Networking;
using TalsaFen.Client.Pages;
using TalsaFen.Client.Shared;
using TalsaFen.Client.Shared.Components;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Tests.Client;

public class FlyoutTests(HubFixture hub) : AppTest(hub, ("HasAuthentication", "false"))
{
    private const string Publication = "0b5d6c1e-2f3a-4b4c-8d5e-6f7a8b9c0d01", Merged = "0b5d6c1e-2f3a-4b4c-8d5e-6f7a8b9c0d02";
    private const string Spring = "1a000000-0000-4000-8000-000000000001", Summer = "1a000000-0000-4000-8000-000000000002";
    /// <summary>
    /// Twenty seconds, since several waits below span whole issue downloads.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

    /// <summary>
    /// RenderIssues shows the Coastal Medicine Review body, whose two issue rows are Spring then
    /// Summer in these tests.
    /// </summary>
    private IRenderedComponent<FlyoutMenuBody> RenderIssues() => Render<FlyoutMenuBody>(p => p.Add(c => c.PublicationId, Publication).Add(c => c.Name, "Coastal Medicine Review"));

    private static IElement Issue(IRenderedComponent<FlyoutMenuBody> menu, int index) => menu.FindAll(".flyout-menu-content")[index];

    [Fact]
    public async Task FlyoutListsThePublicationsWithTheirIssues()
    {
        await InstallContent();
        // The cache is refreshed for Merged first, and the flyout is then expected to list Field
        // Notes, Autumn 2025 beside the first publication's Summer 2025.
        await Get<IContentService>().UpdateMajorCacheBasedOnPublication(Merged);

        var flyout = Render<FlyoutMenu>();

        flyout.WaitForAssertion(() =>
        {
            Assert.Contains("Field Notes, Autumn 2025", flyout.Markup);
            Assert.Contains("Summer 2025", flyout.Markup);
        }, Wait);
        Assert.Equal(["Coastal Medicine Review", "Field Notes Digest"], flyout.FindComponents<FlyoutMenuBody>().Select(b => b.Instance.Name));
        Assert.Equal(["My Bookmarks", "Membership Card"], flyout.FindAll(".flyout-menu-bookmark h2, .flyout-menu-membership h2").Select(h => h.TextContent));
    }

    [Fact]
    public async Task TappedIssuesDownloadOneAfterAnother()
    {
        await InstallContent();
        var menu = RenderIssues();
        menu.WaitForAssertion(() => Assert.Equal(2, menu.FindAll(".flyout-menu-content-div").Count), Wait);

        await menu.InvokeAsync(() => menu.Find(".flyout-menu-content-div").Click());
        // The first tap starts at once, showing a progress bar inside its row.
        menu.WaitForAssertion(() => Assert.NotNull(Issue(menu, 0).QuerySelector(".download-flyout .mud-progress-linear")), Wait);
        // The second tap comes while the first is still running, so it waits its turn.
        await menu.InvokeAsync(() => menu.FindAll(".flyout-menu-content-div")[1].Click());

        // close.svg marks the second issue as queued; tapping it in that state cancels, as the
        // next test shows.
        menu.WaitForAssertion(() => Assert.Contains("close.svg", Issue(menu, 1).InnerHtml), Wait);
        menu.WaitForAssertion(() => Assert.Equal(2, menu.FindAll("img[src='Images/Default/downloaded.png']").Count), Wait);
        var repository = Get<IContentRepository>();
        // Each download is stored, and its event sent, after its last render.
        await Eventually(async () => Assert.True((await repository.CheckFolderAvailableAsync(Spring)).IsDownloaded && (await repository.CheckFolderAvailableAsync(Summer)).IsDownloaded));
        await Eventually(() => Assert.Equal(2, Analytics.Events.Count(e => e.Name == "download_issue")));
    }

    [Fact]
    public async Task TappingAWaitingIssueCancelsIt()
    {
        await InstallContent();
        var menu = RenderIssues();
        menu.WaitForAssertion(() => Assert.Equal(2, menu.FindAll(".flyout-menu-content-div").Count), Wait);
        await menu.InvokeAsync(() => menu.Find(".flyout-menu-content-div").Click());
        menu.WaitForAssertion(() => Assert.NotNull(Issue(menu, 0).QuerySelector(".download-flyout")), Wait);
        // This tap queues Summer behind the running Spring download.
        await menu.FindAll(".flyout-menu-content-div")[1].ClickAsync(new());

        // Tapping the queued row again cancels it, so only Spring ends up stored and Summer's row
        // shows download.svg again.
        await menu.FindAll(".flyout-menu-content-div")[1].ClickAsync(new());

        menu.WaitForAssertion(() => Assert.Single(menu.FindAll("img[src='Images/Default/downloaded.png']")), Wait);
        Assert.False((await Get<IContentRepository>().CheckFolderAvailableAsync(Summer)).IsDownloaded);
        Assert.Contains("download.svg", Issue(menu, 1).InnerHtml);
    }

    [Fact]
    public async Task AQueuedDownloadThatFailsEndsAndTheOneBeforeItIsStored()
    {
        await InstallContent();
        var menu = RenderIssues();
        menu.WaitForAssertion(() => Assert.Equal(2, menu.FindAll(".flyout-menu-content-div").Count), Wait);
        // The first tap's task is kept, not awaited, so the second tap can be queued while it
        // runs.
        var first = menu.Find(".flyout-menu-content-div").ClickAsync(new());
        menu.WaitForAssertion(() => Assert.NotNull(Issue(menu, 0).QuerySelector(".download-flyout")), Wait);
        await menu.FindAll(".flyout-menu-content-div")[1].ClickAsync(new());
        // The queued download then asks a port that nothing answers.
        Get<IConfiguration>()["Domain"] = "http://127.0.0.1:1/";

        // The first tap's handler is awaited to its end before the rows are checked.
        await first.WaitAsync(Wait);

        // The failed download leaves its row back at download.svg, while Spring stays downloaded
        // and only one download_issue event is sent.
        menu.WaitForAssertion(() => Assert.Contains("download.svg", Issue(menu, 1).InnerHtml), Wait);
        Assert.Contains("downloaded.png", Issue(menu, 0).InnerHtml);
        Assert.Single(Analytics.Events, e => e.Name == "download_issue");
    }

    [Fact]
    public async Task AnArticlePublicationListsTheArticlesOfEveryIssue()
    {
        await InstallContent();
        // Both issues are downloaded first so their articles are in the database for the SQL
        // below.
        await Get<IContentService>().GetDownloadIssue(Spring);
        await Get<IContentService>().GetDownloadIssue(Summer);
        // The publication lists articles, and each issue's Research articles sit right under the issue.
        var repository = Get<IContentRepository>();
        await repository.ExecuteSQLCommandAsync($"INSERT INTO MergedPublications (Id, ParentPublicationId, PublicationId, ContentType) VALUES ('{Guid.NewGuid()}', '{Publication}', '{Publication}', 0)");
        await repository.ExecuteSQLCommandAsync($"UPDATE ArticleHtml SET ParentId = '{Spring}' WHERE ParentId = '2b000000-0000-4000-8000-000000000001'");
        await repository.ExecuteSQLCommandAsync($"UPDATE ArticleHtml SET ParentId = '{Summer}' WHERE ParentId = '2b000000-0000-4000-8000-000000000003'");

        var menu = RenderIssues();

        // Four rows are expected, one per article now under the two issues, compared sorted so
        // display order does not matter.
        menu.WaitForAssertion(() => Assert.Equal(4, menu.FindAll(".flyout-menu-issue-name").Count), Wait);
        Assert.Equal(["Heart Rhythm Monitors at Home", "Heat Waves and Older Patients", "New Guidance on Vitamin D", "Sleep and Recovery After Surgery"], menu.FindAll(".flyout-menu-issue-name").Select(p => p.TextContent).Order());
    }

    [Fact]
    public async Task AClosedMenuNoLongerHearsOfDeletedDownloads()
    {
        await InstallContent();
        await Get<IContentRepository>().UpdateFolderDownloadedAsync(Spring);
        var menu = RenderIssues();
        menu.WaitForAssertion(() => Assert.Single(menu.FindAll("img[src='Images/Default/downloaded.png']")), Wait);

        // The component instance is kept so its items can still be read after disposal.
        var closed = menu.Instance;
        await DisposeComponentsAsync();
        // The test expects Spring's item to stay downloaded, which holds only if the disposed menu
        // no longer handles this delete.
        Get<IContentService>().UpdateDeleteDownloads(Spring);

        Assert.True(closed.items.Single(i => i.Id == Spring).IsDownloaded);
    }

    [Fact]
    public async Task AStoredIssueOpensItsSections()
    {
        await InstallContent();
        var flyout = Render<FlyoutMenu>();
        flyout.WaitForAssertion(() => Assert.Contains("Spring 2025", flyout.Markup), Wait);

        // Clicking the first row's link is expected to navigate to Spring's section route and open
        // a submenu listing its Practice and Research sections.
        await flyout.InvokeAsync(() => flyout.Find(".flyout-menu-content a").Click());

        flyout.WaitForAssertion(() => Assert.EndsWith("/SelectionDetails/" + Spring, Get<NavigationManager>().Uri), Wait);
        var submenu = flyout.WaitForComponent<FlyoutSubmenuBody>(Wait);
        submenu.WaitForAssertion(() => Assert.Contains("Practice", submenu.Markup), Wait);
        Assert.Contains("Research", submenu.Markup);
    }

    [Fact]
    public async Task OfflineDownloadIsRefused()
    {
        await InstallContent();
        Alerts.Install();
        var menu = RenderIssues();
        menu.WaitForAssertion(() => Assert.Equal(2, menu.FindAll(".flyout-menu-content-div").Count), Wait);
        // Connectivity is reached through the class and is shared by all tests, so the finally
        // puts Internet back even when the tap throws.
        LinuxEssentials.Connectivity.NetworkAccess = NetworkAccess.None;
        try
        {
            await menu.Find(".flyout-menu-content-div").ClickAsync(new());
        }
        finally
        {
            LinuxEssentials.Connectivity.NetworkAccess = NetworkAccess.Internet;
        }

        Assert.StartsWith("Offline", Assert.Single(Alerts.Shown));
        Assert.False((await Get<IContentRepository>().CheckFolderAvailableAsync(Spring)).IsDownloaded);
    }

    [Fact]
    public async Task ADeletedDownloadShowsAsNotDownloaded()
    {
        await InstallContent();
        Alerts.Install();
        var repository = Get<IContentRepository>();
        // Spring is downloaded and marked so both the menu and the manage page show it stored.
        await Get<IContentService>().GetDownloadIssue(Spring);
        await repository.UpdateFolderDownloadedAsync(Spring);
        var menu = RenderIssues();
        menu.WaitForAssertion(() => Assert.Single(menu.FindAll("img[src='Images/Default/downloaded.png']")), Wait);
        var page = Render<ManageDownloadPage>();
        page.WaitForAssertion(() => Assert.Contains("Spring 2025", page.Markup), Wait);

        // The first delete is declined and leaves Spring downloaded; the second, with no answer
        // queued, is expected to remove it and its folders.
        Alerts.Answers.Enqueue(false);
        await page.Find(".delete-bookmark-icon").ClickAsync(new());
        Assert.True((await repository.CheckFolderAvailableAsync(Spring)).IsDownloaded);
        await page.Find(".delete-bookmark-icon").ClickAsync(new());

        Assert.Equal(2, Alerts.Shown.Count);
        Assert.DoesNotContain("Spring 2025", page.Markup);
        Assert.False((await repository.CheckFolderAvailableAsync(Spring)).IsDownloaded);
        Assert.Empty(await repository.GetFoldersByParentId(Spring));
        // The menu is rendered again with no new parameters so its markup shows the delete before
        // the icon check.
        menu.Render(_ => { });
        Assert.Empty(menu.FindAll("img[src='Images/Default/downloaded.png']"));
    }
}

/// <summary>
/// Unlike FlyoutTests, no HasAuthentication setting is passed here, and a download tap on Spring is
/// expected to lead to the sign-in route carrying that issue's id.
/// </summary>
public class SignedOutFlyoutTests(HubFixture hub) : AppTest(hub)
{
    [Fact]
    public async Task SignedOutDownloadGoesToSignIn()
    {
        await InstallContent();
        var menu = Render<FlyoutMenuBody>(p => p.Add(c => c.PublicationId, "0b5d6c1e-2f3a-4b4c-8d5e-6f7a8b9c0d01"));
        menu.WaitForAssertion(() => Assert.Equal(2, menu.FindAll(".flyout-menu-content-div").Count), TimeSpan.FromSeconds(10));

        await menu.Find(".flyout-menu-content-div").ClickAsync(new());

        await Eventually(() => Assert.EndsWith("/ClientLogin/1a000000-0000-4000-8000-000000000001", Get<NavigationManager>().Uri));
    }
}
