// Stands in for the MAUI platform's app start and lifecycle on Linux: creates the window on the main
// thread (App's OnStart runs), and sends sleep + resume on a "resume" console line or SIGUSR1.
using System.Runtime.InteropServices;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Platform;

namespace MauiLinux;

public static class LinuxApplication
{
    /// <summary>Builds the app on the main thread, creates its window and keeps it until SIGTERM/SIGINT.</summary>
    public static void Run(Func<MauiApp> createApp)
    {
        var main = LinuxEssentials.Dispatcher;
        var window = main.DispatchAsync(() => CreateWindow(createApp())).GetAwaiter().GetResult();
        using var stop = new ManualResetEventSlim();
        using var term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); });
        using var interrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stop.Set(); });
        using var resume = PosixSignalRegistration.Create((PosixSignal)10, c => { c.Cancel = true; main.Dispatch(() => Resume(window)); });
        new Thread(() =>
        {
            while (Console.ReadLine() is { } line)
                if (line.Trim() == "resume") main.Dispatch(() => Resume(window));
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
