namespace TalsaFen.Core.RefreshServices.Interfaces;

public static class RefreshServiceExtensions
{
    /// <summary>
    /// Asks the custom widgets to reload; for callers that run it as a task.
    /// </summary>
    public static Task RefreshCustomWidgetsAsync(this IRefreshCustomWidgetsService service)
    {
        service.CallRequestRefresh();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Hides the web contents panel (an article was opened from it).
    /// </summary>
    public static void CallRequestContentRefresh(this IRefreshWebHeaderService service) => service.CallRequestContentRefresh(false);
}
