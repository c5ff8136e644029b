/*
 * Install progress contract with two parameterless events, their Call methods, and a settable
 * Percentage that handlers must read, since neither event carries a value.
 */
namespace TalsaFen.Core.RefreshServices.Interfaces;

public interface IRefreshInstallProgressService
{
    event Action RefreshRequested;

    event Action RefreshUpdateRequested;

    void CallRequestRefresh(double percentage);

    double Percentage { get; set; }

    void CallRefreshUpdateRequested(bool forceUpdate);
}
