// Stands in for the MAUI platform's app start and lifecycle on Linux: creates the window on the main
// thread (App's OnStart runs), and sends sleep + resume on a "resume" console line or SIGUSR1; "offline" and
// "online" lines change the network access; other lines go to the app's own handler (e.g. pushes, jobs).
using System.Runtime.InteropServices;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Platform;

namespace MauiLinux;

public static class LinuxApplication
{
    /// <summary>Builds the app on the main thread, creates its window and keeps it until SIGTERM/SIGINT.</summary>
    public static void Run(Func<MauiApp> createApp, Action<IServiceProvider, string> command = null)
    {
        var main = LinuxEssentials.Dispatcher;
        var window = main.DispatchAsync(() => CreateWindow(createApp())).GetAwaiter().GetResult();
        using var stop = new ManualResetEventSlim();
        using var term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); });
        using var interrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stop.Set(); });
        using var resume = PosixSignalRegistration.Create((PosixSignal)10, c => { c.Cancel = true; main.Dispatch(() => Resume(window)); });
        new Thread(() =>
        {
            while (Console.ReadLine()?.Trim() is { } line)
                main.Dispatch(() =>
                {
                    if (line == "resume") Resume(window);
                    else if (line is "online" or "offline")
                        LinuxEssentials.Connectivity.NetworkAccess = line == "online" ? NetworkAccess.Internet : NetworkAccess.None;
                    else command?.Invoke(window.Handler!.MauiContext!.Services, line);
                });
        }) { IsBackground = true }.Start();
        stop.Wait();
        main.DispatchAsync(() => { window.Deactivated(); window.Stopped(); window.Destroying(); }).Wait(TimeSpan.FromSeconds(5));
    }

    /// <summary>Creates the app's window with its handlers and runs Created/Activated (App.OnStart).</summary>
    public static IWindow CreateWindow(MauiApp app)
    {
        var context = new MauiContext(app.Services);
        var window = app.Services.GetRequiredService<IApplication>().CreateWindow(new ActivationState(context));
        window.ToHandler(context);
        window.Created();
        window.Activated();
        return window;
    }

    /// <summary>The app goes to the background and comes back, as on a phone.</summary>
    public static void Resume(IWindow window)
    {
        window.Deactivated();
        window.Stopped();
        window.Resumed();
        window.Activated();
    }
}
