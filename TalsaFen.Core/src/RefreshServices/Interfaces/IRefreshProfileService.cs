/*
 * Profile refresh contract: one parameterless event and one Call method with no arguments.
 */
namespace TalsaFen.Core.RefreshServices.Interfaces;

public interface IRefreshProfileService
{
    event Action RefreshRequested;
    void CallRequestRefresh();
}
