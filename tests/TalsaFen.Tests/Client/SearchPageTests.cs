/*
 * Drives the search page through its rendered markup. The Search helper installs content, hooks
 * alerts, renders the page, optionally turns on the AI switch, types a term and clicks search.
 * Each test then checks the result list, the navigation into the carousel, the offline alert or
 * the AI answer block. The signed-out class does not turn authentication off and passes
 * AllowAIsearch as false, so a search leads to sign-in instead. The refused class passes a wrong
 * key, so the AI request fails and its 401 status is shown where the answer would be.
 */
using Bunit;
using MauiLinux;
using Microsoft.AspNetCore.Components;
using Microsoft.Maui.Networking;
using TalsaFen.Client.Pages;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Tests.Client;

public class SearchPageTests(HubFixture hub) : AppTest(hub, ("HasAuthentication", "false"))
{
    /// <summary>
    /// Order matters here: content and alerts are in place before the page renders, and the switch
    /// is changed before the term is typed and the button clicked.
    /// </summary>
    private async Task<IRenderedComponent<SearchPage>> Search(string term, bool ai = false)
    {
        await InstallContent();
        Alerts.Install();
        var page = Render<SearchPage>();
        if (ai)
            page.Find(".switch input").Change(true);
        page.Find(".searchbox").Input(term);
        await page.Find(".searchbtn").ClickAsync(new());
        return page;
    }

    [Fact]
    public async Task LocalSearchListsMatchesAndOpensOneInTheCarouselWithTheTerm()
    {
        var page = await Search("ferry");

        page.WaitForAssertion(() => Assert.Equal("A Day With the Harbour Nurse Team", page.Find(".search-item").TextContent));
        Assert.Contains("1 Results for ferry", page.Find("p.m-20").TextContent);
        // The listener is attached before the click so the navigation the click causes is not
        // missed, and TrySetResult keeps only the first location.
        var moved = new TaskCompletionSource<string>();
        Get<NavigationManager>().LocationChanged += (_, e) => moved.TrySetResult(e.Location);
        page.Find(".search-item").Click();
        var uri = await moved.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.EndsWith("content-carousel/Issue/3c000000-0000-4000-8000-000000000008/2b000000-0000-4000-8000-000000000004/1a000000-0000-4000-8000-000000000002/ferry", uri);
        // The page's open event carries the still empty term, which the analytics service drops.
        Assert.DoesNotContain(Analytics.Events, e => e.Name == "search");

        // Uri.Segments begins with the root "/", so once trimmed, index 1 is content-carousel and
        // indices 2 to 6 are the content type, article, parent, item id and searched term that the
        // carousel takes as parameters.
        var segments = new Uri(uri).Segments.Select(s => s.Trim('/')).ToArray();
        var carousel = Render<ClientApp.Pages.ContentCarouselPage>(p => p.Add(c => c.ContentType, segments[2]).Add(c => c.ArticleId, segments[3])
            .Add(c => c.ParentId, segments[4]).Add(c => c.Id, segments[5]).Add(c => c.SearchedText, segments[6]));
        // The term arriving as the second argument of highlightBodyContent shows that the search
        // text survived the route into the carousel.
        carousel.WaitForAssertion(() => Assert.Contains(JSInterop.Invocations, i => i.Identifier == "highlightBodyContent" && (string)i.Arguments[1] == "ferry"), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task ABlankTermClearsTheResultsWithoutSearching()
    {
        var page = await Search("patients");
        // Five hits for the first term show that results existed, so the empty list afterwards
        // comes from the blank term and not from a lack of matches.
        page.WaitForAssertion(() => Assert.Equal(5, page.FindAll(".search-item").Count));

        // A term of whitespace only counts as blank, and it also removes the results count
        // paragraph.
        page.Find(".searchbox").Input("   ");
        await page.Find(".searchbtn").ClickAsync(new());

        Assert.Empty(page.FindAll(".search-item"));
        Assert.Empty(page.FindAll("p.m-20"));
    }

    [Fact]
    public async Task OfflineTappingAResultShowsTheOfflineAlertAndStays()
    {
        var page = await Search("ferry");
        // The network goes away only after the results are listed, so the search itself ran online
        // and only the tap meets no connection.
        LinuxEssentials.Connectivity.NetworkAccess = NetworkAccess.None;

        page.Find(".search-item").Click();

        page.WaitForAssertion(() => Assert.Equal(["Offline: You appear to be offline, please connect to the internet to login"], Alerts.Shown));
        // Besides the alert, the URI must never contain content-carousel, which shows the tap did
        // not navigate.
        await Eventually(() => Assert.DoesNotContain("content-carousel", Get<NavigationManager>().Uri));
    }

    [Fact]
    public async Task AISearchStreamsTheHubAnswerNamingItsSourceArticles()
    {
        var page = await Search("How long do patch monitors record?", ai: true);

        page.WaitForAssertion(() => Assert.StartsWith("According to \"Heart Rhythm Monitors at Home\" (Coastal Medicine Review): Adhesive patch monitors let patients record every heartbeat for up to fourteen days",
            page.Find(".ai-search-response-block").TextContent), TimeSpan.FromSeconds(10));
        // In AI mode only the answer block is rendered, with no local result items next to it.
        Assert.Empty(page.FindAll(".search-item"));
    }
}

public class SearchPageSignedOutTests(HubFixture hub) : AppTest(hub, ("AllowAIsearch", "false"))
{
    [Fact]
    public async Task SearchingSignedOutGoesToSignInAndRemembersThePage()
    {
        await InstallContent();
        var page = Render<SearchPage>();
        // With AllowAIsearch false, the AI switch is not rendered at all.
        Assert.Empty(page.FindAll(".switch"));

        page.Find(".searchbox").Input("ferry");
        await page.Find(".searchbtn").ClickAsync(new());

        await Eventually(() => Assert.EndsWith("/ClientLogin", Get<NavigationManager>().Uri));
        // CurrentUri on the global model keeps the page name, search2, for use after sign-in.
        await Eventually(() => Assert.Equal("search2", Get<TalsaFen.Core.Models.AppStructure.GlobalModel>().CurrentUri));
    }
}

public class SearchPageRefusedTests(HubFixture hub) : AppTest(hub, ("HasAuthentication", "false"), ("AI-Search:Azure_OpenAI_API_Key", "wrong"))
{
    [Fact]
    public async Task ARefusedAIQueryShowsTheErrorInPlaceOfTheAnswer()
    {
        // No content is installed, so only the AI path runs, and the wrong key makes its request
        // come back with status 401.
        var page = Render<SearchPage>();
        page.Find(".switch input").Change(true);
        page.Find(".searchbox").Input("sleep");
        await page.Find(".searchbtn").ClickAsync(new());

        page.WaitForAssertion(() => Assert.Contains("Status: 401", page.Find(".ai-search-response-block").TextContent), TimeSpan.FromSeconds(10));
    }
}
