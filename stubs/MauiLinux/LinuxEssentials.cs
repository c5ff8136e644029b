// Stands in for the MAUI platform's device APIs on Linux: installs the Linux implementations below
// into MAUI's own (internal) SetCurrent/SetDefault hooks and sets the dispatcher.
using System.Reflection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace MauiLinux;

public static class LinuxEssentials
{
    static readonly object Gate = new();
    static readonly List<string> opened = new();

    public static LinuxDispatcher Dispatcher { get; } = new();
    public static LinuxConnectivity Connectivity { get; private set; }
    public static LinuxClipboard Clipboard { get; private set; }
    public static LinuxEmail Email { get; private set; }

    /// <summary>What Share, Browser and Launcher were asked to open, oldest first.</summary>
    public static IReadOnlyList<string> Opened { get { lock (Gate) return opened.ToArray(); } }

    /// <summary>
    /// Share, Browser, Launcher, Clipboard and the settings call end here: the request is only
    /// logged and printed, whereas MAUI would hand it to the system.
    /// </summary>
    internal static void RecordOpened(string what)
    {
        lock (Gate) opened.Add(what);
        Console.WriteLine("[MauiLinux] " + what);
    }

    public static void Install(string appDataDirectory)
    {
        var dir = Path.GetFullPath(appDataDirectory);
        Directory.CreateDirectory(dir);
        lock (Gate) opened.Clear();
        Connectivity = new LinuxConnectivity();
        Clipboard = new LinuxClipboard();
        var launcher = new LinuxLauncher();
        Email = new LinuxEmail();
        Set(typeof(Preferences), "SetDefault", new LinuxPreferences(Path.Combine(dir, "preferences.json")));
        Set(typeof(FileSystem), "SetCurrent", new LinuxFileSystem(dir));
        Set(typeof(Microsoft.Maui.Networking.Connectivity), "SetCurrent", Connectivity);
        Set(typeof(DeviceInfo), "SetCurrent", new LinuxDeviceInfo());
        Set(typeof(AppInfo), "SetCurrent", new LinuxAppInfo());
        Set(typeof(Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard), "SetDefault", Clipboard);
        Set(typeof(Share), "SetDefault", new LinuxShare());
        Set(typeof(Microsoft.Maui.ApplicationModel.Communication.Email), "SetDefault", Email);
        Set(typeof(Browser), "SetDefault", launcher);
        Set(typeof(Launcher), "SetDefault", launcher);
        typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.Static | BindingFlags.NonPublic)!
            .Invoke(null, new object[] { (Func<bool>)(() => !Dispatcher.IsDispatchRequired), (Action<Action>)(a => Dispatcher.Dispatch(a)) });
        DispatcherProvider.SetCurrent(Dispatcher);
    }

    static void Set(Type api, string hook, object implementation) =>
        api.GetMethod(hook, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(null, new[] { implementation });
}
