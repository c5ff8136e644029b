/*
 * Web header refresh contract with eight events and eight Call methods, one pair per header area
 * such as thumb navigation, search, zoom and content. Seven events and seven Call methods carry a
 * bool, and auth validation carries nothing.
 */
namespace TalsaFen.Core.RefreshServices.Interfaces;

public interface IRefreshWebHeaderService
{
    event Action<bool> RefreshRequested;

    event Action<bool> RefreshThumbNavRequested;

    event Action<bool> RefreshContentRequested;

    event Action<bool> RefreshSearchRequested;

    /// <summary>
    /// This is the only event without an argument, which matches the argument-less
    /// CallRefreshAuthValidationRequested.
    /// </summary>
    event Action RefreshAuthValidationRequested;

    event Action<bool> RefreshZoomControlRequested;

    event Action<bool> RefreshZoomOptionRequested;

    event Action<bool> RefreshAllPublocationOptionRequested;


    void CallRequestRefresh(bool refresh);

    void CallRequestContentRefresh(bool refresh);

    void CallRefreshAuthValidationRequested();

    void CallRefreshSearchRequested(bool refresh);

    void CallRefreshThumbNavRequested(bool refresh);

    void CallRefreshZoomControlRequested(bool refresh);

    void CallRefreshZoomOptionRequested(bool refresh);

    void CallRefreshAllPublocationOptionRequested(bool refresh);
}
