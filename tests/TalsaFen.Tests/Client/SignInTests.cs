/*
 * Covers the client's sign-in paths. These are the ClientLogin form with its return routes and
 * permission check, the router's guard around a protected page, the account login form, the
 * profile and log-out, the membership card, and subscription. SOAP sign-in and the permission gate
 * in widgets and the flyout are included too. Tests fill forms through their inputs and buttons,
 * then wait for navigation, for the current user stored in the repository, or for keys in local
 * storage. The static CurrentUser is shared with the SOAP tests, so both wait for the stored user
 * in the same way.
 */
using Bunit;
using ClientApp;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using MauiLinux;
using Microsoft.AspNetCore.Components;
using Microsoft.Maui.Networking;
using TalsaFen.Client.Pages;
using TalsaFen.Client.Pages.Account;
using TalsaFen.Client.Pages.Components;
using TalsaFen.Client.Shared.Components;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Tests.Client;

public class SignInTests(HubFixture hub) : AppTest(hub)
{
    /// <summary>
    /// The timeout for assertions whose outcome arrives some time after a form is submitted.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    /// <summary>
    /// The value is read fresh on each access, so it reflects navigations made after the test
    /// began.
    /// </summary>
    private string Uri => Get<NavigationManager>().Uri;

    /// <summary>
    /// ArticleId and WidgetId choose where a successful sign-in returns, and null leaves them
    /// unset. The click only starts sign-in, so callers must wait for its outcome.
    /// </summary>
    private IRenderedComponent<ClientLogin> SignIn(string login, string password, string articleId = null, string widgetId = null)
    {
        var cut = Render<ClientLogin>(p => p.Add(c => c.ArticleId, articleId).Add(c => c.WidgetId, widgetId));
        cut.Find("input[placeholder=Username]").Change(login);
        cut.Find("input[placeholder=Password]").Change(password);
        cut.Find("button.login-button").Click();
        return cut;
    }

    private Task<AppUser> CurrentUser() => CurrentUser(Get<IContentRepository>());

    /// <summary>The stored current user, once the sign-in page has stored one.</summary>
    internal static async Task<AppUser> CurrentUser(IContentRepository repository)
    {
        AppUser user = null;
        // The assignment inside Assert.NotNull keeps the last user read, so the value returned is
        // the non-null one that passed.
        await Eventually(async () => Assert.NotNull(user = await repository.GetCurrentUser()));
        return user;
    }

    [Fact]
    public async Task ClientLoginStoresTheUserAndReturnsToTheArticle()
    {
        SignIn("dana", "harbor-light-7", "a-1", "w-1");

        // With both an article and a widget, the return route is
        // content-carousel/StreamBased/{widget}/{article}, so w-1 comes before a-1 even though it
        // is passed after it.
        await Eventually(() => Assert.EndsWith("content-carousel/StreamBased/w-1/a-1", Uri));
        var user = await CurrentUser();
        Assert.True(user.IsAuthorized);
        // The permissions are stored as a single comma-joined string.
        Assert.Equal("CMR,FND", user.PermissionList);
        Assert.Contains("\"Dana\"", LocalStorage["Profile"]);
    }

    [Fact]
    public async Task ReturnToTheIssueChecksThePermissionAsTheFlyoutDoes()
    {
        // Validation is switched on in configuration at run time. The account used lacks the
        // issue's permission, so it returns home with the same alert the flyout shows.
        Get<IConfiguration>()["NeedPermissionValidation"] = "true";
        await InstallContent();
        Alerts.Install();

        SignIn("lee", "reef-lantern-4", "1a000000-0000-4000-8000-000000000002");

        await Eventually(() => Assert.EndsWith("/home", Uri));
        Assert.Equal(["No Permission: You do not have permission to view this article, please purchase subscription."], Alerts.Shown);
    }

    [Fact]
    public async Task RouterSeesTheSignInAndTheLogOut()
    {
        // Removing the registered IAuthorizationService and adding AuthorizationCore gives the
        // router the framework's default authorization service.
        Services.RemoveAll<IAuthorizationService>();
        Services.AddAuthorizationCore();
        var navigation = Get<NavigationManager>();
        navigation.NavigateTo("/bookmarkcarousal");
        var main = Render<Main>();
        main.WaitForElement("input[placeholder=Username]");
        // The form is filled inside InvokeAsync, so the change and click events run on the
        // renderer's dispatcher that Main renders on.
        await main.InvokeAsync(() =>
        {
            main.Find("input[placeholder=Username]").Change("dana");
            main.Find("input[placeholder=Password]").Change("harbor-light-7");
            main.Find("button.login-button").Click();
        });
        await Eventually(() => Assert.EndsWith("/home", Uri));

        navigation.NavigateTo("/bookmarkcarousal");
        // Once signed in, the protected page renders, but for this account it only shows the
        // subscription notice.
        main.WaitForAssertion(() => Assert.Contains("please purchase subscription", main.Markup));

        navigation.NavigateTo("/settings");
        main.WaitForAssertion(() => main.FindAll("button.settings-button").Single(b => b.TextContent == "Log out").Click());
        await Eventually(() => Assert.DoesNotContain("/settings", Uri));
        navigation.NavigateTo("/bookmarkcarousal");
        // After log-out, the same page sends the visitor back to ClientLogin.
        await Eventually(() => Assert.EndsWith("/ClientLogin", Uri));
    }

    [Fact]
    public async Task WrongPasswordAndEmptyFieldAreRefused()
    {
        var cut = SignIn("dana", "");
        // An empty password is refused straight away, so the message is checked without any wait.
        Assert.Contains("Please enter your username and password.", cut.Markup);

        cut = SignIn("dana", "harbor-light-8");
        // The wrong password does need the wait, and afterwards no current user is stored.
        cut.WaitForAssertion(() => Assert.Contains("Invalid Credentials", cut.Markup), Wait);
        Assert.Null(await Get<IContentRepository>().GetCurrentUser());
    }

    [Fact]
    public async Task AccountLoginStoresTheProfile()
    {
        var cut = Render<Login>();
        // Submitting the empty form shows the required-field message for the username.
        cut.Find("form").Submit();
        Assert.Contains("The username field is required.", cut.Markup);

        cut.Find("input[placeholder=Username]").Change("sam");
        cut.Find("input[placeholder=Password]").Change("tidepool-3");
        cut.Find("form").Submit();

        await Eventually(() => Assert.EndsWith("/account/profile2", Uri));
        Assert.Contains("\"Trial\"", LocalStorage["Profile"]);
        // This form stores an AuthToken in local storage as well as the profile.
        Assert.True(LocalStorage.ContainsKey("AuthToken"));
    }

    [Fact]
    public async Task ProfileShowsTheUserAndSignOutClearsIt()
    {
        SignIn("dana", "harbor-light-7");
        await CurrentUser();
        // Replace collapses the double spaces in the rendered heading so that the full name
        // matches.
        Assert.Contains("Dana Reader", Render<Profile>().WaitForElement(".flyout-profile h3", Wait).TextContent.Replace("  ", " "));

        var settings = Render<SettingsPage>();
        settings.WaitForAssertion(() => settings.FindAll("button.settings-button").Single(b => b.TextContent == "Log out"), Wait);
        settings.FindAll("button.settings-button").Single(b => b.TextContent == "Log out").Click();

        // Log-out removes Profile from local storage and clears the stored current user, after
        // which the flyout profile shows Anonymous.
        await Eventually(() => Assert.False(LocalStorage.ContainsKey("Profile")));
        Assert.Null(await Get<IContentRepository>().GetCurrentUser());
        var profile = Render<FlyoutProfile>();
        profile.WaitForAssertion(() => Assert.Contains("Anonymous", profile.Markup), Wait);
    }

    [Theory]
    [InlineData("lee", "reef-lantern-4", "M-20417")]
    [InlineData("dana", "harbor-light-7", "JOIN THE SOCIETY")]
    public async Task MembershipCardShowsTheMembersCardElseTheInvitation(string login, string password, string shown)
    {
        // Before sign-in the card page shows the invitation.
        Assert.Contains("JOIN THE SOCIETY", Render<MembershipCardPage>().Markup);

        SignIn(login, password);
        await CurrentUser();

        var card = Render<MembershipCardPage>();
        // The header icon appearing marks the render for the signed-in user. The theory then
        // expects a member number for one account and the invitation for the other.
        card.WaitForAssertion(() => Assert.Contains("membership.svg", card.Find("img.membership-header-icon").GetAttribute("src")), Wait);
        Assert.Contains(shown, card.Markup);
    }

    [Fact]
    public async Task SubscribeEndsWithNoPurchaseAndNoAccess()
    {
        var cut = Render<ClientLogin>();
        cut.FindAll("button.login-button").Single(b => b.TextContent == "Subscribe").Click();

        // Subscribe finds no purchase, so no user is stored and authentication does not validate.
        cut.WaitForAssertion(() => Assert.Contains("We could not find a subscription on your account.", cut.Markup), Wait);
        Assert.Null(await Get<IContentRepository>().GetCurrentUser());
        Assert.False(await Get<IContentRepository>().ValidateAuthentication());

        var settings = Render<SettingsPage>();
        // Restore subscription on the settings page reaches the same outcome and points the reader
        // to the login page.
        settings.WaitForAssertion(() => settings.FindAll("button.settings-button").Single(b => b.TextContent == "Restore subscription").Click(), Wait);
        settings.WaitForAssertion(() => Assert.Contains("We could not find a subscription on your account. Please go to the login page", settings.Markup), Wait);
        Assert.Null(await Get<IContentRepository>().GetCurrentUser());
    }
}

/// <summary>
/// With UseSOAPAuthentication on and no article given, a successful ClientLogin returns to /home.
/// </summary>
public class SoapSignInTests(HubFixture hub) : AppTest(hub, ("UseSOAPAuthentication", "true"))
{
    [Fact]
    public async Task SoapSignInStoresTheUserWithPermissions()
    {
        var cut = Render<ClientLogin>();
        cut.Find("input[placeholder=Username]").Change("sam");
        cut.Find("input[placeholder=Password]").Change("tidepool-3");
        cut.Find("button.login-button").Click();

        await Eventually(() => Assert.EndsWith("/home", Get<NavigationManager>().Uri));
        var user = await SignInTests.CurrentUser(Get<IContentRepository>());
        // Comparing a tuple checks the id, login type, authorization flag and permission string in
        // one assertion.
        Assert.Equal(("u-1002", "SOAP", true, "CMR"), (user.Id, user.LoginType, user.IsAuthorized, user.PermissionList));
    }
}

public class PermissionGateTests(HubFixture hub) : AppTest(hub, ("NeedPermissionValidation", "true"))
{
    [Fact]
    public async Task WidgetAndFlyoutSendToSignInThenCheckPermissionAndConnection()
    {
        await InstallContent();
        Alerts.Install();
        var repository = Get<IContentRepository>();
        // The single TopStoryViewModel widget supplies the story whose tap is gated.
        var widget = (await repository.GetAllWidgetsList()).Single(w => w.WidgetType == "TopStoryViewModel");
        var story = Render<WidgetContainer>(p => p.Add(c => c.Widgets, [widget])).WaitForComponent<TopStoryWidget>(TimeSpan.FromSeconds(10));
        story.Find("a.clickable-area").Click();
        // While signed out, tapping the story goes to ClientLogin with the article and widget ids
        // in the route.
        await Eventually(() => Assert.EndsWith($"/ClientLogin/{story.Instance.Item.ArticleId}/{widget.Id}", Get<NavigationManager>().Uri));

        // A stored, authorized current user whose only permission is FND makes the flyout's issue
        // fail the permission check.
        await repository.SaveUserInfo([new AppUser { Id = "u-9", IsAuthorized = true, IsCurrentUser = true, PermissionList = "FND" }]);
        var flyout = Render<FlyoutMenuBody>(p => p.Add(c => c.PublicationId, "0b5d6c1e-2f3a-4b4c-8d5e-6f7a8b9c0d01"));
        flyout.WaitForElement(".flyout-menu-issue-name", TimeSpan.FromSeconds(10)).ParentElement.Click();
        await Eventually(() => Assert.Contains("No Permission: You do not have permission to view this article, please purchase subscription.", Alerts.Shown));

        // Going offline last, the same tap now raises the offline alert.
        LinuxEssentials.Connectivity.NetworkAccess = NetworkAccess.None;
        story.Find("a.clickable-area").Click();
        await Eventually(() => Assert.Contains("Offline: You appear to be offline, please connect to the internet to login", Alerts.Shown));
    }
}
