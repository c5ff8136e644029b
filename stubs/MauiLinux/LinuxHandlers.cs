// Stands in for the MAUI platform's Window and ContentPage handlers: no native view, they only hand
// their content on to its own handler, so pages (and their DisplayAlert) work on Linux.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Platform;

namespace MauiLinux;

public class LinuxWindowHandler : ElementHandler<IWindow, object>
{
    public static IPropertyMapper<IWindow, LinuxWindowHandler> Mapper = new PropertyMapper<IWindow, LinuxWindowHandler>(ElementMapper)
    {
        [nameof(IWindow.Content)] = (handler, window) => window.Content?.ToHandler(handler.MauiContext!),
    };

    public LinuxWindowHandler() : base(Mapper) { }

    /// <summary>
    /// A plain object stands for the native window, so nothing is shown on screen, unlike MAUI's
    /// platform handlers, which create native views.
    /// </summary>
    protected override object CreatePlatformElement() => new();
}

public class LinuxPageHandler : ViewHandler<IContentView, object>
{
    public static IPropertyMapper<IContentView, LinuxPageHandler> Mapper = new PropertyMapper<IContentView, LinuxPageHandler>(ViewMapper)
    {
        [nameof(IContentView.Content)] = (handler, page) => (page.PresentedContent as IView)?.ToHandler(handler.MauiContext!),
    };

    public LinuxPageHandler() : base(Mapper) { }

    protected override object CreatePlatformView() => new();
}

public static class LinuxPlatformExtensions
{
    public static MauiAppBuilder UseLinuxPlatform(this MauiAppBuilder builder)
    {
        builder.Services.AddLinuxPlatform();
        return builder;
    }

    public static IServiceCollection AddLinuxPlatform(this IServiceCollection services) =>
        services.ConfigureMauiHandlers(handlers =>
        {
            handlers.AddHandler<Window, LinuxWindowHandler>();
            handlers.AddHandler<ContentPage, LinuxPageHandler>();
        });
}
