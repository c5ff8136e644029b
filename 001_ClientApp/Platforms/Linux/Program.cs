// The Linux start (no MAUI platform exists here): device part with its data folder, then the app's
// window served at http://127.0.0.1:<MauiLinux:Port, default 5080> until stopped (stubs/MauiLinux).
using MauiLinux;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Maui.ApplicationModel.Communication;
using TalsaFen.Core.Models.ContactForm;
using TalsaFen.Core.Services.Interfaces;

namespace ClientApp;

public static class Program
{
    public static void Main(string[] args)
    {
        LinuxEssentials.Install(Environment.GetEnvironmentVariable("MauiLinux__AppData")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ClientApp"));
        LinuxApplication.Run(() =>
        {
            var app = MauiProgram.CreateMauiApp();
            LinuxEssentials.Email.Write = app.Services.GetRequiredService<BrowserAlerts>().PromptAsync;
            LinuxEssentials.Email.Send = (message, from) => SendToSupport(app.Services, message, from);
            return app;
        });
    }

    /// <summary>The device's mail is delivered to the content hub through the app's ContactService.</summary>
    public static async Task<bool> SendToSupport(IServiceProvider services, EmailMessage message, string from)
    {
        using var scope = services.CreateScope();
        return await scope.ServiceProvider.GetRequiredService<IContactService>()
            .SendEmailAsync(new ContactFormModel { Name = from, Email = from, Message = message.Body });
    }
}
