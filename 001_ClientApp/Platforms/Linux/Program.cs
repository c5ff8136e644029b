// The Linux start (no MAUI platform exists here): device part with its data folder, then the app's
// window served at http://127.0.0.1:<MauiLinux:Port, default 5080> until stopped (stubs/MauiLinux).
using MauiLinux;

namespace ClientApp;

public static class Program
{
    public static void Main(string[] args)
    {
        LinuxEssentials.Install(Environment.GetEnvironmentVariable("MauiLinux__AppData")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ClientApp"));
        LinuxApplication.Run(MauiProgram.CreateMauiApp);
    }
}
