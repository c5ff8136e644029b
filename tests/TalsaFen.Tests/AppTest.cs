using System.Text.Json;
using Aptabase.Maui;
using Bunit;
using ClientApp;
using ContentHub;
using MauiLinux;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Controls.Hosting;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Tests;

/// <summary>
/// One content hub for the whole run, on free ports, serving its sample publication.
/// </summary>
public sealed class HubFixture : IAsyncLifetime
{
    public WebApplication Hub { get; private set; }
    public string Domain { get; private set; }
    public string SearchEndpoint { get; private set; }

    public async Task InitializeAsync()
    {
        Hub = ContentHubServer.Build(["--Port=0", "--HttpsPort=0"]);
        await Hub.StartAsync();
        Domain = Hub.Urls.First(u => u.StartsWith("http:")) + "/";
        SearchEndpoint = Hub.Urls.First(u => u.StartsWith("https:"));
    }

    public async Task DisposeAsync() => await Hub.StopAsync();
}

[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<HubFixture>
{
}

/// <summary>
/// The app's services as MauiProgram registers them (AddAppServices), its appsettings.json pointed at
/// the test hub, a new data folder, and browser local storage kept in memory.
/// </summary>
[Collection("app")]
public abstract class AppTest : BunitContext
{
    protected readonly HubFixture HubFixture;
    protected readonly string DataDirectory = Path.Combine(Path.GetTempPath(), "talsafen-app-" + Guid.NewGuid());
    protected readonly Dictionary<string, string> LocalStorage = new();
    protected readonly AptabaseClient Analytics = new();
    private bool appStarted;

    protected AppTest(HubFixture hub, params (string Key, string Value)[] settings)
    {
        HubFixture = hub;
        LinuxEssentials.Install(DataDirectory);
        using var stream = typeof(MauiProgram).Assembly.GetManifestResourceStream("ClientApp.appsettings.json");
        var json = new StreamReader(stream).ReadToEnd()
            .Replace("http://127.0.0.1:5100/", hub.Domain).Replace("https://127.0.0.1:5101", hub.SearchEndpoint);
        var configuration = new ConfigurationBuilder()
            .AddJsonStream(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(json)))
            .AddInMemoryCollection(settings.ToDictionary(s => s.Key, s => s.Value))
            .Build();
        Services.AddSingleton<IConfiguration>(configuration);
        Services.AddSingleton<IAptabaseClient>(Analytics);
        Services.AddAppServices();
        JSInterop.Mode = JSRuntimeMode.Loose;
        DefaultWaitTimeout = TimeSpan.FromSeconds(20);
        Services.AddSingleton<IJSRuntime>(new BrowserStorage(JSInterop.JSRuntime, LocalStorage));
    }

    protected T Get<T>() => Services.GetRequiredService<T>();

    /// <summary>
    /// Retries an assertion for up to 20 s, for what no render signals (navigation, storage, alerts,
    /// events): a page's async handlers go on after their awaits. When the time runs out, the last
    /// failure is the test's.
    /// </summary>
    protected static async Task Eventually(Func<Task> assertion)
    {
        var end = DateTime.UtcNow.AddSeconds(20);
        while (true)
        {
            try { await assertion(); return; }
            catch (Exception) when (DateTime.UtcNow < end) { await Task.Delay(50); }
        }
    }

    protected static Task Eventually(Action assertion) => Eventually(() => { assertion(); return Task.CompletedTask; });

    /// <summary>
    /// Starts the app as the Linux start does, on this test's data folder: MauiProgram builds it and its
    /// window is created, so App's OnStart runs. The components rendered here are then joined to it as
    /// the web view joins them: they share the app's own singletons.
    /// </summary>
    protected async Task<(MauiApp App, Microsoft.Maui.IWindow Window)> StartApp()
    {
        Environment.SetEnvironmentVariable("Domain", HubFixture.Domain);
        Environment.SetEnvironmentVariable("MauiLinux__Port", "0");
        try
        {
            var app = MauiProgram.CreateMauiApp();
            appStarted = true;
            var window = await LinuxEssentials.Dispatcher.DispatchAsync(() => LinuxApplication.CreateWindow(app));
            foreach (var service in app.Services.GetRequiredService<BlazorWebViewServices>().Services)
                if (service.Lifetime == ServiceLifetime.Singleton && service.ServiceType.Namespace?.StartsWith("TalsaFen") == true)
                    Services.AddSingleton(service.ServiceType, app.Services.GetRequiredService(service.ServiceType));
            return (app, window);
        }
        finally
        {
            Environment.SetEnvironmentVariable("Domain", null);
            Environment.SetEnvironmentVariable("MauiLinux__Port", null);
        }
    }

    /// <summary>
    /// Installs the main publication from the hub, as the loader page does on first run.
    /// </summary>
    protected Task InstallContent() => Get<IContentService>().InstantiateContentAsync(true);

    protected override void Dispose(bool disposing)
    {
        // A page's or a started app's work can go on after the test, so the store stays open: closing
        // it under a running query crashed the test host. A started app's data folder stays too.
        base.Dispose(disposing);
        if (disposing && !appStarted)
            try { Directory.Delete(DataDirectory, true); } catch (IOException) { }
    }
}

/// <summary>
/// The browser's localStorage as Blazored.LocalStorage calls it; every other call goes to bunit.
/// </summary>
public sealed class BrowserStorage(IJSRuntime inner, Dictionary<string, string> items) : IJSRuntime
{
    public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object[] args) => InvokeAsync<TValue>(identifier, CancellationToken.None, args);

    public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object[] args)
    {
        object result;
        switch (identifier)
        {
            case "localStorage.setItem": items[(string)args[0]] = (string)args[1]; result = null; break;
            case "localStorage.getItem": result = items.GetValueOrDefault((string)args[0]); break;
            case "localStorage.removeItem": items.Remove((string)args[0]); result = null; break;
            case "localStorage.clear": items.Clear(); result = null; break;
            case "localStorage.hasOwnProperty": result = items.ContainsKey((string)args[0]); break;
            case "localStorage.key": result = items.Keys.ElementAtOrDefault(Convert.ToInt32(args[0])); break;
            case "eval" when args[0] as string == "localStorage.length": result = items.Count; break;
            case "eval" when args[0] as string == "Object.keys(localStorage)": result = items.Keys.ToList(); break;
            default: return inner.InvokeAsync<TValue>(identifier, cancellationToken, args);
        }
        return ValueTask.FromResult(result is null ? default : (TValue)(result is TValue ? result : JsonSerializer.Deserialize<TValue>(JsonSerializer.Serialize(result))));
    }
}

/// <summary>
/// A MAUI application whose page shows each DisplayAlert here: the alert is recorded and answered
/// with the next queued answer (accept when none is queued).
/// </summary>
public static class Alerts
{
    public static readonly List<string> Shown = [];
    public static readonly Queue<bool> Answers = new();

    public static void Install()
    {
        Shown.Clear();
        Answers.Clear();
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp(_ => new Application { MainPage = new ContentPage() });
        builder.Services.AddLinuxPlatform();
        builder.Services.AddKeyedSingleton<Func<Page, AlertArguments, Task<bool>>>("Microsoft.Maui.Controls.DisplayAlert",
            (_, _) => (_, alert) =>
            {
                lock (Shown) Shown.Add(alert.Title + ": " + alert.Message);
                return Task.FromResult(Answers.Count == 0 || Answers.Dequeue());
            });
        LinuxApplication.CreateWindow(builder.Build());
    }
}
