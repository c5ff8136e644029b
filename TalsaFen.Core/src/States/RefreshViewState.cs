using CommunityToolkit.Mvvm.ComponentModel;

namespace TalsaFen.Core.States;

/// <summary>
/// Pull-to-refresh state shared by the page hosting the web view (its binding context) and the
/// screens that react to a pull.
/// </summary>
public class RefreshViewState : ObservableObject
{
    private bool _isEnabled;
    private bool _isRefreshing;

    public bool IsEnabled
    {
        get => _isEnabled;
        set => SetProperty(ref _isEnabled, value);
    }

    public bool IsRefreshing
    {
        get => _isRefreshing;
        set => SetProperty(ref _isRefreshing, value);
    }

    public void SetIsEnabled(bool isEnabled) => IsEnabled = isEnabled;

    public void SetIsRefreshing(bool isRefreshing) => IsRefreshing = isRefreshing;
}
