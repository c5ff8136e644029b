// The Linux start (no MAUI platform exists here): device part with its data folder, then the app's
// window served at http://127.0.0.1:<MauiLinux:Port, default 5080> until stopped (stubs/MauiLinux).
using MauiLinux;

namespace ClientApp;

public static class Program
{
    static Program()
    {
        // The device's mail composer: the message is written in the browser and sent through the app's ContactService.
        LinuxEmail.Write = text => Services.GetRequiredService<Microsoft.AspNetCore.Components.WebView.Maui.BrowserAlerts>().PromptAsync(text);
        LinuxEmail.Send = (message, from) => SupportMail.Send(Services, message, from);
    }

    static IServiceProvider Services => Microsoft.Maui.Controls.Application.Current.Windows[0].Handler.MauiContext.Services;

    public static void Main(string[] args)
    {
        LinuxEssentials.Install(Environment.GetEnvironmentVariable("MauiLinux__AppData")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ClientApp"));
        LinuxApplication.Run(MauiProgram.CreateMauiApp);
    }
}
