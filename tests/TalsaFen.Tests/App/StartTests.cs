using ClientApp;
using MauiLinux;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Maui.Dispatching;

namespace TalsaFen.Tests.App;

[Collection("app")]
public class StartTests(HubFixture hub)
{
    [Fact]
    public async Task StartServesTheHostPageAndRunsOnStart()
    {
        LinuxEssentials.Install(Path.Combine(Path.GetTempPath(), "talsafen-start-" + Guid.NewGuid()));
        Environment.SetEnvironmentVariable("Domain", hub.Domain);
        Environment.SetEnvironmentVariable("MauiLinux__Port", "0");
        try
        {
            var app = MauiProgram.CreateMauiApp();
            var window = await LinuxEssentials.Dispatcher.DispatchAsync(() => LinuxApplication.CreateWindow(app));

            var analytics = (Aptabase.Maui.AptabaseClient)app.Services.GetService(typeof(Aptabase.Maui.IAptabaseClient));
            Assert.Contains(analytics.Events, e => e.Name == "app_open");
            using var http = new HttpClient();
            var webView = (BlazorWebView)((Microsoft.Maui.Controls.ContentPage)((Microsoft.Maui.Controls.Window)window).Page).Content;
            var page = await http.GetStringAsync(((BlazorWebViewHandler)webView.Handler).Url);
            Assert.Contains("<div id=\"app\">", page);
            Assert.Contains("_framework/blazor.webview.js", page);
        }
        finally
        {
            Environment.SetEnvironmentVariable("Domain", null);
            Environment.SetEnvironmentVariable("MauiLinux__Port", null);
        }
    }
}
