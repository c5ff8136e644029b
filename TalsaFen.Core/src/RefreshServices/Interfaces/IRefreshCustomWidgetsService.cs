namespace TalsaFen.Core.RefreshServices.Interfaces;

/// <summary>
/// Signals that custom widgets must reload their content.
/// </summary>
public interface IRefreshCustomWidgetsService
{
    event Action RefreshRequested;
    void CallRequestRefresh();
}
