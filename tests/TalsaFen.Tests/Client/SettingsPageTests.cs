/*
 * Exercises the settings page and the PIN page. The text size buttons save a repository setting,
 * and the version line joins the app's version and build strings. Reset warns first, and only an
 * accepted warning clears the first-run state. A content PIN either loads the settings of that
 * PIN's app or is refused with an error snackbar.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Maui.ApplicationModel;
using MudBlazor;
using TalsaFen.Client.Pages;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Tests.Client;

public class SettingsPageTests(HubFixture hub) : AppTest(hub)
{
    [Fact]
    public async Task TextSizeIsSavedAndVersionComesFromAppInfo()
    {
        await InstallContent();
        var page = Render<SettingsPage>();

        page.Find("button.size4").Click();

        page.WaitForAssertion(() => Assert.Contains("activebutton", page.Find("button.size4").ClassName));
        // Pressing size4 stores 1.25 under TextSize in the repository, not only in the page's
        // state.
        Assert.Equal("1.25", await Get<IContentRepository>().GetSettingsForKeyAsync("TextSize"));
        Assert.Contains(AppInfo.Current.VersionString + "." + AppInfo.Current.BuildString, page.Find(".version-text").TextContent);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task ResetAfterTheWarningReturnsToFirstRun(bool accept)
    {
        Alerts.Install();
        // The queued answer is the one the warning receives, so the theory runs once accepting and
        // once declining.
        Alerts.Answers.Enqueue(accept);
        await InstallContent();
        // A first-run flag, a version date and one downloaded folder are set up, so an accepted
        // reset has something to clear and a declined one has something to keep.
        LocalStorage["IsAppOpened"] = "true";
        var repository = Get<IContentRepository>();
        await repository.UpdateFolderDownloadedAsync((await repository.GetAllMasterFoldersAsync()).First().Id);
        var page = Render<SettingsPage>();

        page.WaitForElement(".reset-button").Click();

        page.WaitForAssertion(() => Assert.Single(Alerts.Shown));
        Assert.StartsWith("Warning!", Alerts.Shown[0]);
        // All three checks flip with accept: accepting removes IsAppOpened, the version date and
        // every download, while declining leaves all of them.
        await Eventually(() => Assert.Equal(accept, !LocalStorage.ContainsKey("IsAppOpened")));
        Assert.Equal(accept, await repository.GetVersionDateByIdAsync() == null);
        Assert.Equal(accept, (await repository.GetDownloads()).Count == 0);
    }
}

public class PinCodePageTests(HubFixture hub) : AppTest(hub, ("IsPinApp", "true"))
{
    [Fact]
    public async Task PinLoadsTheAppOfThatPinAndAWrongPinIsRefused()
    {
        var settings = Render<SettingsPage>();
        // The PIN page is reached from settings through a confirmation, and the URI check proves
        // that this path ends at settings/pincode.
        settings.WaitForAssertion(() => settings.FindAll("button.settings-button").Single(b => b.TextContent == "Change content PIN").Click());
        settings.WaitForElement(".confirmation-buttons button.primary").Click();
        settings.WaitForAssertion(() => Assert.EndsWith("/settings/pincode", Get<NavigationManager>().Uri));
        var page = Render<PinCodePage>();

        page.Find(".pin-input").Change("9999");
        page.Find("button.settings-button").Click();
        page.WaitForAssertion(() => Assert.Contains(Get<ISnackbar>().ShownSnackbars, s => s.Severity == Severity.Error));
        // A refused PIN writes no AppSettings, so the later check can only see the accepted PIN's
        // result.
        Assert.False(LocalStorage.ContainsKey("AppSettings"));

        page.Find(".pin-input").Change("1357");
        page.Find("button.settings-button").Click();
        page.WaitForAssertion(() => Assert.EndsWith("/", Get<NavigationManager>().Uri), TimeSpan.FromSeconds(10));
        // The stored AppSettings hold the id tied to the accepted PIN, and a version date shows
        // that its content was loaded.
        Assert.Contains("0b5d6c1e-2f3a-4b4c-8d5e-6f7a8b9c0d02", LocalStorage["AppSettings"]);
        Assert.NotNull(await Get<IContentRepository>().GetVersionDateByIdAsync());
    }
}
