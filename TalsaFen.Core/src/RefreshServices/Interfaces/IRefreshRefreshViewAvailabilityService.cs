/*
 * Refresh availability contract: a settable IsEnabled flag, a parameterless event, and a Call
 * method taking the flag.
 */
namespace TalsaFen.Core.RefreshServices.Interfaces;

public interface IRefreshRefreshViewAvailabilityService
{
    event Action RefreshRequested;

    bool IsEnabled { get; set; }

    void CallRequestRefresh(bool isEnabled);
}
