namespace TalsaFen.Core.Constants;

/// <summary>Pages the flyout menu navigates to (the lower-cased name is the route).</summary>
public enum FlyoutPageType
{
    HOME
}
