// Stands in for Microsoft.AspNetCore.Components.WebView.Maui's BlazorWebView and RootComponent:
// a MAUI view naming the host page and the root components that its handler serves.
using Microsoft.Maui.Controls;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2021/maui", "Microsoft.AspNetCore.Components.WebView.Maui")]

namespace Microsoft.AspNetCore.Components.WebView.Maui;

public class BlazorWebView : View
{
    public string HostPage { get; set; }

    public IList<RootComponent> RootComponents { get; } = new List<RootComponent>();
}

public class RootComponent
{
    public string Selector { get; set; }

    public Type ComponentType { get; set; }
}

public class BlazorWebViewDeveloperTools
{
    public bool Enabled { get; set; }
}
