using Aptabase.Maui;
using ClientApp;
using MauiLinux;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Networking;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Tests.App;

/// <summary>
/// The real app started in-process against the test hub: what App does on start, on resume and when
/// the network comes back.
/// </summary>
[Collection("app")]
public class LifecycleTests(HubFixture hub) : IAsyncLifetime
{
    const string Main = "0b5d6c1e-2f3a-4b4c-8d5e-6f7a8b9c0d01", Merged = "0b5d6c1e-2f3a-4b4c-8d5e-6f7a8b9c0d02";
    readonly string data = Path.Combine(Path.GetTempPath(), "talsafen-life-" + Guid.NewGuid());
    MauiApp app;
    IWindow window;
    IContentRepository repository;
    AptabaseClient analytics;

    public async Task InitializeAsync()
    {
        LinuxEssentials.Install(data);
        Environment.SetEnvironmentVariable("Domain", hub.Domain);
        Environment.SetEnvironmentVariable("MauiLinux__Port", "0");
        app = MauiProgram.CreateMauiApp();
        window = await LinuxEssentials.Dispatcher.DispatchAsync(() => LinuxApplication.CreateWindow(app));
        repository = app.Services.GetRequiredService<IContentRepository>();
        analytics = (AptabaseClient)app.Services.GetRequiredService<IAptabaseClient>();
        await Until(async () => await Articles(Main) > 0 && await Articles(Merged) > 0);
    }

    public Task DisposeAsync()
    {
        Environment.SetEnvironmentVariable("Domain", null);
        Environment.SetEnvironmentVariable("MauiLinux__Port", null);
        return Task.CompletedTask;
    }

    [Fact]
    public async Task StartTracksTheDeviceAndOpenAndInstallsEachPublicationFromTheHub()
    {
        Assert.True(await Articles(Merged) > 0 && await Articles(Main) > 0);
        Assert.Contains(analytics.Events, e => e.Name == "device_model" && ((string)e.Props["device_model"]).StartsWith("Model name: Linux"));
        Assert.Contains(analytics.Events, e => e.Name == "app_open" && (string)e.Props["app_open"] == "first_time_open");
    }

    [Fact]
    public async Task ResumeTracksTheResumeAndReinstallsTheArticles()
    {
        await repository.ExecuteSQLCommandAsync("DELETE FROM ArticleHtml");

        await LinuxEssentials.Dispatcher.DispatchAsync(() => LinuxApplication.Resume(window));

        Assert.Contains(analytics.Events, e => e.Name == "app_open" && (string)e.Props["app_open"] == "app_resume");
        await Until(async () => await Articles(Merged) > 0 && await Articles(Main) > 0);
    }

    [Fact]
    public async Task BackOnlineSavesArticleImagesFromTheHubAndKeepsSavedOnes()
    {
        File.WriteAllText(Path.Combine(data, "ecg-strip.png"), "saved");

        LinuxEssentials.Connectivity.NetworkAccess = NetworkAccess.None;
        LinuxEssentials.Connectivity.NetworkAccess = NetworkAccess.Internet;

        await Until(() => Task.FromResult(File.Exists(Path.Combine(data, "heart-monitor.png"))));
        Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "ContentHubData", "images", "heart-monitor.png")), File.ReadAllBytes(Path.Combine(data, "heart-monitor.png")));
        Assert.Equal("saved", File.ReadAllText(Path.Combine(data, "ecg-strip.png")));
    }

    async Task<int> Articles(string publicationId)
    {
        var count = 0;
        foreach (var issue in await repository.GetFoldersByParentId(publicationId) ?? [])
            foreach (var section in await repository.GetFoldersByParentId(issue.Id) ?? [])
                count += (await repository.GetAllChildArticlesAsync(section.Id)).Count;
        return count;
    }

    static async Task Until(Func<Task<bool>> done)
    {
        for (var i = 0; i < 100 && !await done(); i++)
            await Task.Delay(100);
        Assert.True(await done());
    }
}
