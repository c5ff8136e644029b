/*
 * Lays out the page as a container holding the static header, a main region with the MudBlazor
 * snackbar provider followed by the routed body, and an optional thumb navigation bar. Before
 * rendering, it seeds local storage with application settings from configuration. It also decides
 * from app config whether the thumb nav appears.
 */
using Blazored.LocalStorage;
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using TalsaFen.Client.Shared.Components;
using TalsaFen.Core.Models.AppStructure;
using TalsaFen.Core.Models.Account;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using TalsaFen.Core.Services.Interfaces;
using Microsoft.JSInterop;

namespace TalsaFen.Client.Shared
{
    public class MainLayout : LayoutComponentBase
    {
        #region  Inject Services

        [Inject]
        private IAppConfig _appConfig { get; set; }
        [Inject]
        private IConfiguration _configuration { get; set; }
        [Inject]
        private ILocalStorageService _localStorage { get; set; }
        [Inject]
        private IHttpService _httpService { get; set; }
        [Inject]
        private IJSRuntime JSRuntime { get; set; }


        #endregion Inject Services

        #region Public Parameters

        /// <summary>
        /// OnInitializedAsync overwrites this from app config, so a value set by a parent does not
        /// decide the thumb nav.
        /// </summary>
        [Parameter]
        public bool IsThumbNav { get; set; }

        #endregion Public Parameters

        protected override async Task OnInitializedAsync()
        {

            // Settings are written only when the "AppSettings" key is absent, so values already in
            // storage are kept even if configuration later changes.
            if (!await _localStorage.ContainKeyAsync("AppSettings"))
            {
                AppSettingsModel Appsettings = new AppSettingsModel()
                {
                    ApplicationId = _configuration.GetValue<string>("ApplicationId"),
                    PublicationId = _configuration.GetValue<string>("PublicationId"),
                    AIModel = _configuration.GetValue<string>("AIModel")
                };

                await _localStorage.SetItemAsync("AppSettings", Appsettings);
            }
            // The thumb nav shows only when IsThumbNavOnHomeScreen is on and GetCurrentThumbNav is
            // true; every other combination gives false.
            if (_appConfig.IsThumbNavOnHomeScreen) { IsThumbNav = _appConfig.GetCurrentThumbNav; }
            else { IsThumbNav = false; }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container");
            builder.AddAttribute(2, "id", "container-id");
            // The CSS safe-area inset pads the top so content sits below a device notch or status
            // bar.
            builder.AddAttribute(3, "style", "padding-top: env(safe-area-inset-top);");

            builder.OpenComponent<HeaderStatic>(4);
            builder.CloseComponent();

            builder.OpenElement(5, "main");
            builder.AddAttribute(6, "class", "main");
            builder.OpenComponent<MudSnackbarProvider>(7);
            builder.CloseComponent();
            builder.AddContent(8, Body);
            builder.CloseElement();

            // The thumb nav is rendered in a fixed, non-flyout mode, with its layout and widget
            // names passed as parameters.
            if (IsThumbNav)
            {
                builder.OpenComponent<ThumbNavStatic>(9);
                builder.AddComponentParameter(10, "LayoutName", "Main Layout");
                builder.AddComponentParameter(11, "WidgetName", "Thumb Nav");
                builder.AddComponentParameter(12, "IsFlyout", false);
                builder.CloseComponent();
            }

            builder.CloseElement();
        }
    }
}
