// The Linux start (no MAUI platform exists here): device part with its data folder, then the app's
// window served at http://127.0.0.1:<MauiLinux:Port, default 5080> until stopped (stubs/MauiLinux).
// As the push service and the job scheduler would: a console line "push title|message|key=value&..."
// hands a received push to the push delegate, "jobs" runs the registered jobs.
using MauiLinux;
using Shiny.Jobs;
using Shiny.Push;

namespace ClientApp;

public static class Program
{
    static Program()
    {
        // The device's mail composer: a message the app gives no body is written in the browser.
        LinuxEmail.Write = text => Services.GetRequiredService<Microsoft.AspNetCore.Components.WebView.Maui.BrowserAlerts>().PromptAsync(text);
    }

    static IServiceProvider Services => Microsoft.Maui.Controls.Application.Current.Windows[0].Handler.MauiContext.Services;

    public static void Main(string[] args)
    {
        LinuxEssentials.Install(Environment.GetEnvironmentVariable("MauiLinux__AppData")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ClientApp"));
        LinuxApplication.Run(MauiProgram.CreateMauiApp, Command);
    }

    static async void Command(IServiceProvider services, string line)
    {
        if (line.StartsWith("push "))
        {
            var parts = line[5..].Split('|');
            var data = (parts.ElementAtOrDefault(2) ?? "").Split('&', StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split('=', 2)).ToDictionary(p => p[0], p => p.ElementAtOrDefault(1) ?? "");
            await services.GetRequiredService<IPushDelegate>().OnReceived(new PushNotification(data, new PushNotificationContent(parts[0], parts.ElementAtOrDefault(1))));
        }
        else if (line == "jobs")
        {
            var jobs = services.GetRequiredService<IJobManager>();
            foreach (var job in jobs.GetJobs())
                await jobs.Run(job.Identifier);
        }
    }
}
