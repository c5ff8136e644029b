using TalsaFen.Core.RefreshServices.Interfaces;

namespace TalsaFen.Core;

/// <summary>
/// Services set by the app start for code that is not built by dependency injection. Each one may
/// be absent (null); callers then fall back to their own handling.
/// </summary>
public static class MyServices
{
    public static IInstallProgressRelay RefreshService { get; set; }
}

/// <summary>
/// Forwards install progress to a screen's refresh callback until the install ends.
/// </summary>
public interface IInstallProgressRelay
{
    Task RefreshAsync(IRefreshInstallProgressService progress, Func<Task> refresh, CancellationToken cancellationToken);
}
