/*
 * Drives the help page, and the two pages reached from it, as rendered components, and checks that
 * help topics, the support email, the feature tour, the privacy link and the policy frame all
 * follow the installed content. Each test installs content first. Most tests go through OpenHelp,
 * which stubs the email writer and waits for the page before any click. Results are read from what
 * the platform stubs record, the snackbar service, navigation and local storage, not from the page
 * markup alone.
 */
using System.Text.Json;
using Bunit;
using MauiLinux;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using TalsaFen.Client.Pages;
using TalsaFen.Client.Pages.Components;
using TalsaFen.Core.Models.Help;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Tests.Client;

public class HelpPageTests(HubFixture hub) : AppTest(hub, ("ContactSupportDetailsOnSettingsPage", "false"))
{
    async Task<IRenderedComponent<HelpPage>> OpenHelp(string message)
    {
        // Content is installed before rendering so the page finds its topics and settings when it
        // loads.
        await InstallContent();
        LinuxEmail.Write = _ => Task.FromResult(message);
        var page = Render<HelpPage>();
        // OpenHelp returns only once the privacy button exists, so tests can click at once.
        page.WaitForElement(".privacytext");
        return page;
    }

    [Fact]
    public async Task HelpTopicsAndContactSupportComposeToTheStoredAddress()
    {
        var message = "Help needed " + Guid.NewGuid();
        var page = await OpenHelp(message);
        var topics = JsonSerializer.Deserialize<List<HelpText>>(await Get<IContentRepository>().GetHelpText());
        Assert.All(topics, t => Assert.Contains(t.Title, page.Markup));
        var support = JsonSerializer.Deserialize<SupportDetails>(await Get<IContentRepository>().GetSettingsForKeyAsync("SupportDetails"));

        await page.InvokeAsync(() => page.Find("button.contactSupportText").Click());

        // The text the stubbed writer returned appears after the last bar. Nothing between the
        // subject marker and that bar means no subject is expected.
        await Eventually(() => Assert.Contains($"email: to {support.Email} | subject  | {message}", LinuxEssentials.Opened));
    }

    [Fact]
    public async Task AComposerFailureIsReportedAsAComposeError()
    {
        var page = await OpenHelp("");
        // The writer is swapped only after the page is open, so the failure hits the support click
        // and not the page load.
        LinuxEmail.Write = _ => Task.FromException<string>(new IOException("The browser is gone."));

        await page.InvokeAsync(() => page.Find("button.contactSupportText").Click());

        await Eventually(() => Assert.NotEmpty(Get<ISnackbar>().ShownSnackbars));
        Assert.Contains(Get<ISnackbar>().ShownSnackbars, s => s.Message == "Error occurred while composing an email.");
    }

    [Fact]
    public async Task FeatureTourShowsStoredSlidesAndFinishingMarksTheVisit()
    {
        var page = await OpenHelp("");
        // The tour button only changes the address, so the onboarding page is rendered separately
        // afterwards.
        await page.InvokeAsync(() => page.Find("button.center-align.contect-button").Click());
        await Eventually(() => Assert.EndsWith("/Onboarding", Get<NavigationManager>().Uri));
        var tour = Render<Onboarding>();

        tour.WaitForAssertion(() => Assert.Equal(3, tour.FindAll(".content-header").Count));
        await tour.InvokeAsync(() => tour.FindAll(".next-button").Last().Click());

        // Finishing the last slide writes IsAppOpened to local storage before the page goes home.
        await Eventually(() => Assert.True(LocalStorage.ContainsKey("IsAppOpened")));
        Assert.True(LocalStorage.ContainsKey("IsAppOpened"));
        await Eventually(() => Assert.EndsWith("/home", Get<NavigationManager>().Uri));
    }

    [Fact]
    public async Task PrivacyStatementOpensThePolicyAddress()
    {
        var page = await OpenHelp("");
        var policy = JsonSerializer.Deserialize<Policy>(await Get<IContentRepository>().GetSettingsForKeyAsync("Policys"));

        await page.InvokeAsync(() => page.Find("button.privacytext").Click());

        await Eventually(() => Assert.NotEmpty(LinuxEssentials.Opened));
        Assert.Contains("launcher: " + policy.PrivacyPolicyUrl, LinuxEssentials.Opened);
    }

    [Theory]
    [InlineData("true", "privacy")]
    [InlineData("terms", "terms")]
    public async Task PolicyPageShowsTheConfiguredAddressInItsFrame(string isPolicy, string page)
    {
        await InstallContent();

        // IsPolicy is a string. "true" gives a frame at Domain + "pages/privacy" and "terms" gives
        // Domain + "pages/terms".
        var policy = Render<PrivacyPolicyPage>(p => p.Add(c => c.IsPolicy, isPolicy));

        policy.WaitForAssertion(() => Assert.Equal(HubFixture.Domain + "pages/" + page, policy.Find("iframe").GetAttribute("src")), TimeSpan.FromSeconds(5));
    }
}
