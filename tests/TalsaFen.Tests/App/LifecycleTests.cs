/*
 * Starts the real app against the shared hub and checks what its start, resume and reconnect leave
 * behind: recorded analytics events, installed articles, stored merged publications and saved
 * image files. Each test calls Start first, which builds the app through StartApp, takes the
 * repository and the analytics client from the app's own services, and waits until both
 * publications have articles. Articles counts by walking two levels of folders below a publication
 * and adding each folder's child articles.
 */
using Aptabase.Maui;
using Bunit;
using ClientApp;
using MauiLinux;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Networking;
using TalsaFen.Client.Pages.Initialization;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Tests.App;

/// <summary>
/// The real app started in-process against the test hub, with the web view's components joined to it:
/// what App and the loader do on a first run, and what App does on resume and when the network comes back.
/// </summary>
public class LifecycleTests(HubFixture hub) : AppTest(hub)
{
    /// <summary>
    /// The two publication ids the hub serves; Start waits until each of them has at least one
    /// article.
    /// </summary>
    const string Main = "0b5d6c1e-2f3a-4b4c-8d5e-6f7a8b9c0d01", Merged = "0b5d6c1e-2f3a-4b4c-8d5e-6f7a8b9c0d02";
    IWindow window;
    IContentRepository repository;
    AptabaseClient analytics;

    /// <summary>Starts the app and waits for its start's cache work to install each publication.</summary>
    async Task Start()
    {
        (var app, window) = await StartApp();
        repository = app.Services.GetRequiredService<IContentRepository>();
        // The cast reaches the concrete client so its recorded Events can be inspected.
        analytics = (AptabaseClient)app.Services.GetRequiredService<IAptabaseClient>();
        await Eventually(async () => Assert.True(await Articles(Main) > 0 && await Articles(Merged) > 0));
    }

    [Fact]
    public async Task FirstRunTracksTheStartInstallsEachPublicationAndTheLoaderStoresTheMergedOnes()
    {
        await Start();
        Assert.Contains(analytics.Events, e => e.Name == "device_model" && ((string)e.Props["device_model"]).StartsWith("Model name: Linux"));
        Assert.Contains(analytics.Events, e => e.Name == "app_open" && (string)e.Props["app_open"] == "first_time_open");
        // The window's page holds the BlazorWebView, and its handler exposes the URL the web view
        // loads.
        var webView = (BlazorWebView)((ContentPage)((Window)window).Page).Content;
        Assert.Contains("_framework/blazor.webview.js", await new HttpClient().GetStringAsync(((BlazorWebViewHandler)webView.Handler).Url));

        // The start's cache work has stored a content version before the web view's loader runs.
        Render<LoaderPage>();

        // The loader finishes by navigating to Onboarding, which is awaited because no render
        // signals it.
        await Eventually(() => Assert.EndsWith("/Onboarding", Get<NavigationManager>().Uri));
        Assert.Equal(["Field Notes Digest"], (await repository.GetMergedPublicationsAsync(Main)).Select(p => p.Name));
    }

    [Fact]
    public async Task ResumeTracksTheResumeAndReinstallsTheArticles()
    {
        await Start();
        // Emptying the article table drops both counts to zero, so the wait below only passes once
        // resume has reinstalled the articles.
        await repository.ExecuteSQLCommandAsync("DELETE FROM ArticleHtml");

        await LinuxEssentials.Dispatcher.DispatchAsync(() => LinuxApplication.Resume(window));

        Assert.Contains(analytics.Events, e => e.Name == "app_open" && (string)e.Props["app_open"] == "app_resume");
        await Eventually(async () => Assert.True(await Articles(Merged) > 0 && await Articles(Main) > 0));
    }

    [Fact]
    public async Task BackOnlineSavesArticleImagesFromTheHubAndKeepsSavedOnes()
    {
        await Start();
        // A file already on disk with known text, to show that reconnecting does not overwrite
        // saved images.
        File.WriteAllText(Path.Combine(DataDirectory, "ecg-strip.png"), "saved");

        // Going offline and then online raises a connectivity change back to Internet.
        LinuxEssentials.Connectivity.NetworkAccess = NetworkAccess.None;
        LinuxEssentials.Connectivity.NetworkAccess = NetworkAccess.Internet;

        await Eventually(() => Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "ContentHubData", "images", "heart-monitor.png")), File.ReadAllBytes(Path.Combine(DataDirectory, "heart-monitor.png"))));
        Assert.Equal("saved", File.ReadAllText(Path.Combine(DataDirectory, "ecg-strip.png")));
    }

    async Task<int> Articles(string publicationId)
    {
        var count = 0;
        // A null folder list counts as empty, so a publication with no folders gives 0.
        foreach (var issue in await repository.GetFoldersByParentId(publicationId) ?? [])
            foreach (var section in await repository.GetFoldersByParentId(issue.Id) ?? [])
                count += (await repository.GetAllChildArticlesAsync(section.Id)).Count;
        return count;
    }
}
