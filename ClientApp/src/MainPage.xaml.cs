#if ANDROID
using Android.Media;
#endif

namespace ClientApp;

public partial class MainPage : ContentPage
{
    private readonly TalsaFen.Core.States.RefreshViewState _refreshViewState;

    public MainPage(TalsaFen.Core.States.RefreshViewState refreshViewState)
    {
        InitializeComponent();
        BindingContext = refreshViewState;
        _refreshViewState = refreshViewState;

    }

    /// <summary>
    /// The handler exists here, so the platform activity and its resources can be read.
    /// </summary>
    protected override void OnHandlerChanged()
    {
        base.OnHandlerChanged();

        if (OperatingSystem.IsAndroidVersionAtLeast(34))
        {
            var display = DeviceDisplay.MainDisplayInfo;
            var statusBarHeight = GetStatusBarHeight();

#if ANDROID
            var density = Platform.CurrentActivity.Resources.DisplayMetrics.Density;
#endif

        }
    }

    private int GetStatusBarHeight()
    {
        int result = 0;
#if ANDROID
        // A result of zero means the Android resource was not found; the height then stays zero.
        int resourceId = Platform.CurrentActivity.Resources.GetIdentifier("status_bar_height", "dimen", "android");
        if (resourceId > 0)
        {
            // The value is in physical pixels; dividing by the display density gives
            // device-independent units.
            result = Platform.CurrentActivity.Resources.GetDimensionPixelSize(resourceId);
        }
#endif
        return result;
    }


}
