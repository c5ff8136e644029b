/*
 * Switches the app to Arabic when the configuration asks for it. It sets a CSS custom property on
 * the page body through JavaScript, then makes ar-SA the culture and UI culture for the current
 * thread and the default for threads created afterwards.
 */
using Microsoft.JSInterop;
using TalsaFen.Core.Services.Interfaces;
using System.Globalization;
using System.Threading;

namespace TalsaFen.Core.Services.Logic
{
    public class MangeCultureAndLanguage
    {
        private IJSRuntime _jsRuntime { get; set; }
        private IAppConfig _appConfig { get; set; }


        public MangeCultureAndLanguage(IJSRuntime _jsRuntime, IAppConfig _appConfig)
        {
            this._jsRuntime = _jsRuntime;
            this._appConfig = _appConfig;
        }

        /// <summary>
        /// async void, so callers cannot await it or know when the switch has finished; when
        /// IsItArabicLanguage is false nothing changes.
        /// </summary>
        public async void SetCulture()
        {
            if (_appConfig.IsItArabicLanguage)
            {
                await _jsRuntime.InvokeVoidAsync("eval", "document.body.style.setProperty('--app-transform-scale', 'rtl');");
                Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("ar-SA");
                Thread.CurrentThread.CurrentUICulture = CultureInfo.CreateSpecificCulture("ar-SA");
                CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CreateSpecificCulture("ar-SA");
                CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CreateSpecificCulture("ar-SA");
            }
        }

    }
}
