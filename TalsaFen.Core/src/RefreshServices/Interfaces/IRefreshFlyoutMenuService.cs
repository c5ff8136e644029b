/*
 * Flyout menu refresh contract: two events, one carrying a bool, and two Call methods.
 */
namespace TalsaFen.Core.RefreshServices.Interfaces;

public interface IRefreshFlyoutMenuService
{
    event Action RefreshRequested;
    event Action<bool> RefreshBurgerRequested;
    void CallRequestRefresh();
    void CallRefreshBurgerRequested(bool refresh);
}
