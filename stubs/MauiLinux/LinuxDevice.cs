// Stands in for MAUI's platform FileSystem, Connectivity, DeviceInfo, AppInfo, Clipboard, Share,
// Browser and Launcher on Linux. Share/Browser/Launcher record what they were asked to open, Clipboard
// what was copied.
using System.Reflection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace MauiLinux;

public class LinuxFileSystem(string appDataDirectory) : IFileSystem
{
    public string AppDataDirectory => appDataDirectory;

    public string CacheDirectory => Directory.CreateDirectory(Path.Combine(appDataDirectory, "cache")).FullName;

    public Task<Stream> OpenAppPackageFileAsync(string filename) =>
        Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));

    public Task<bool> AppPackageFileExistsAsync(string filename) =>
        Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
}

public class LinuxConnectivity : IConnectivity
{
    /// <summary>
    /// Access starts as Internet and changes only through this setter, whereas MAUI's own
    /// Connectivity follows the operating system's network state and has no setter.
    /// </summary>
    NetworkAccess access = NetworkAccess.Internet;

    public NetworkAccess NetworkAccess
    {
        get => access;
        set
        {
            if (access == value) return;
            access = value;
            ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(value, ConnectionProfiles));
        }
    }

    public IEnumerable<ConnectionProfile> ConnectionProfiles =>
        access == NetworkAccess.None ? [] : [ConnectionProfile.Ethernet];

    public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
}

public class LinuxDeviceInfo : IDeviceInfo
{
    public string Model => "Linux";
    public string Manufacturer => "Linux";
    public string Name => Environment.MachineName;
    public string VersionString => Environment.OSVersion.Version.ToString();
    public Version Version => Environment.OSVersion.Version;
    public DevicePlatform Platform { get; } = DevicePlatform.Create("Linux");
    public DeviceIdiom Idiom => DeviceIdiom.Desktop;
    public DeviceType DeviceType => DeviceType.Physical;
}

public class LinuxAppInfo : IAppInfo
{
    static readonly Assembly App = Assembly.GetEntryAssembly() ?? typeof(LinuxAppInfo).Assembly;

    public string PackageName => App.GetName().Name;
    public string Name => App.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? PackageName;
    public Version Version => App.GetName().Version ?? new Version(1, 0);
    public string VersionString => Version.ToString(3);
    public string BuildString => Math.Max(Version.Revision, 0).ToString();
    public void ShowSettingsUI() => LinuxEssentials.RecordOpened("settings: " + Name);
    /// <summary>
    /// The theme is always Light here, whereas MAUI reports the system's current theme.
    /// </summary>
    public AppTheme RequestedTheme => AppTheme.Light;
    public AppPackagingModel PackagingModel => AppPackagingModel.Unpackaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
}

/// <summary>
/// The text lives only in this object, not in the system clipboard as with MAUI, so other programs
/// never see it.
/// </summary>
public class LinuxClipboard : IClipboard
{
    string text;

    public bool HasText => !string.IsNullOrEmpty(text);

    public Task SetTextAsync(string text)
    {
        this.text = text;
        LinuxEssentials.RecordOpened("clipboard: " + text);
        ClipboardContentChanged?.Invoke(this, EventArgs.Empty);
        return Task.CompletedTask;
    }

    public Task<string> GetTextAsync() => Task.FromResult(text);

    public event EventHandler<EventArgs> ClipboardContentChanged;
}

public class LinuxShare : IShare
{
    public Task RequestAsync(ShareTextRequest request) => Record(request.Title, request.Text, request.Uri);

    public Task RequestAsync(ShareFileRequest request) => Record(request.Title, request.File?.FullPath);

    public Task RequestAsync(ShareMultipleFilesRequest request) =>
        Record(request.Title, string.Join(", ", request.Files?.Select(f => f.FullPath) ?? []));

    static Task Record(params string[] parts)
    {
        LinuxEssentials.RecordOpened("share: " + string.Join(" | ", parts.Where(p => !string.IsNullOrEmpty(p))));
        return Task.CompletedTask;
    }
}

public class LinuxLauncher : IBrowser, ILauncher
{
    /// <summary>
    /// Nothing is opened and true is always returned, whereas MAUI hands the URI to the system
    /// browser.
    /// </summary>
    public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options) => Record("browser: " + uri);

    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(uri.IsAbsoluteUri);

    public Task<bool> OpenAsync(Uri uri) => Record("launcher: " + uri);

    public Task<bool> OpenAsync(OpenFileRequest request) => Record("launcher: " + request.File?.FullPath);

    public Task<bool> TryOpenAsync(Uri uri) => uri.IsAbsoluteUri ? OpenAsync(uri) : Task.FromResult(false);

    static Task<bool> Record(string what)
    {
        LinuxEssentials.RecordOpened(what);
        return Task.FromResult(true);
    }
}
