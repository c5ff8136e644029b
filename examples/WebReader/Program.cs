// A short browser host for the Web* components: Blazor Server on 127.0.0.1 with the services the
// app registers (MauiProgram.AddAppServices), the web-only ones, and the device part on a data folder.
using System.Net;
using Aptabase.Maui;
using ClientApp;
using Microsoft.Extensions.DependencyInjection;
using MauiLinux;
using Microsoft.AspNetCore.Rewrite;
using TalsaFen.Core.Services.Interfaces;
using TalsaFen.Core.Services.Logic;

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
using (var settings = typeof(MauiProgram).Assembly.GetManifestResourceStream("ClientApp.appsettings.json"))
    builder.Configuration.AddJsonStream(settings);
builder.Configuration.AddJsonFile("webreader.json").AddEnvironmentVariables().AddCommandLine(args);

LinuxEssentials.Install(builder.Configuration["WebReader:AppData"]
    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WebReader"));

builder.Services.AddAppServices();
builder.Services.AddSingleton<IAptabaseClient, AptabaseClient>();
builder.Services.AddScoped<IIndexedDBService, IndexedDBService>();
builder.Services.AddRazorPages();
builder.Services.AddServerSideBlazor();
builder.WebHost.UseStaticWebAssets();
builder.WebHost.UseKestrel(k => k.Listen(IPAddress.Loopback, builder.Configuration.GetValue("WebReader:Port", 5098)));

var app = builder.Build();
// The app's own images and styles (ClientApp/wwwroot) at the paths its components name.
app.UseRewriter(new RewriteOptions().AddRewrite("^(Images|css)/(.*)", "_content/ClientApp/$1/$2", true));
app.UseStaticFiles();
app.MapBlazorHub();
app.MapFallbackToPage("/_Host");
app.Run();
