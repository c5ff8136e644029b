/*
 * Renders NavMenu with an issue id already in local storage, and checks that the nav lists that
 * issue and its stored sections and carries a display:flex style.
 */
using Bunit;
using TalsaFen.Client.Shared;

namespace TalsaFen.Tests.Client;

public class NavMenuTests(HubFixture hub) : AppTest(hub)
{
    [Fact]
    public async Task TheMenuShowsTheIssuesWithTheStoredIssuesSections()
    {
        await InstallContent();
        LocalStorage["issueId"] = "1a000000-0000-4000-8000-000000000001";

        var menu = Render<NavMenu>();

        menu.WaitForAssertion(() => Assert.Contains("Research", menu.Find("nav").TextContent), TimeSpan.FromSeconds(20));
        Assert.Contains("Spring 2025", menu.Find("nav").TextContent);
        Assert.StartsWith("display:flex", menu.Find("nav").GetAttribute("style"));
    }
}
