/*
 * Provides the page shell: a container holding the web header, and a main area with the MudBlazor
 * snackbar provider followed by the routed page body. During initialization it seeds browser local
 * storage with application settings read from configuration, then reads the current thumb-nav flag
 * from the app config service.
 */
using System.Threading.Tasks;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using MudBlazor;
using TalsaFen.Core.Models.Account;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Client.Shared
{
    public class Web_MainLayout : LayoutComponentBase
    {
        [Inject] private IJSRuntime JSRuntime { get; set; }
        [Inject] private IAppConfig _appConfig { get; set; }
        [Inject] private IConfiguration _configuration { get; set; }
        [Inject] private ILocalStorageService _localStorage { get; set; }
        [Inject] private IHttpService _httpService { get; set; }
        [Parameter] public bool IsThumbNav { get; set; }

        protected override async Task OnInitializedAsync()
        {
            // Settings are written only when the key is absent. Once stored, later configuration
            // values are not picked up until the key is removed from local storage.
            if (!await _localStorage.ContainKeyAsync("AppSettings"))
            {

                var appSettings = new AppSettingsModel
                {
                    ApplicationId = _configuration.GetValue<string>("ApplicationId"),
                    PublicationId = _configuration.GetValue<string>("PublicationId"),
                    AIModel = _configuration.GetValue<string>("AIModel"),
                };

                await _localStorage.SetItemAsync("AppSettings", appSettings);
            }

            // Replaces whatever value the parameter received with the app config's current
            // setting.
            IsThumbNav = _appConfig.GetCurrentThumbNav;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container");
            builder.AddAttribute(2, "id", "container-id");
            builder.OpenComponent<WebHeader>(3);
            builder.CloseComponent();

            builder.OpenElement(4, "main");
            builder.AddAttribute(5, "class", "main");
            // The snackbar provider is rendered once in the layout, ahead of the page Body inside
            // main.
            builder.OpenComponent<MudSnackbarProvider>(6);
            builder.CloseComponent();
            builder.AddContent(7, Body);
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
