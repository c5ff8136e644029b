using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using TalsaFen.Core.Languages;
using TalsaFen.Core.RefreshServices.Interfaces;
using TalsaFen.Core.Services.Interfaces;
using TalsaFen.Core.Services.Logic;

namespace TalsaFen.Client.Pages.Initialization
{
    /// <summary>
    /// First screen: installs the publication's content when the app has none yet, showing the
    /// install progress, then opens the onboarding tour on first use or the home page.
    /// </summary>
    public partial class LoaderPage : IDisposable
    {
        [Inject] private IContentService _contentService { get; set; }
        [Inject] private IContentRepository _contentRepository { get; set; }
        [Inject] private MigrationManager _migrationManager { get; set; }
        [Inject] private IRefreshInstallProgressService _refreshService { get; set; }
        [Inject] private ILocalStorageService _localStorage { get; set; }
        [Inject] private NavigationManager _navigationManager { get; set; }
        [Inject] private IStringLocalizer<Language> _myResource { get; set; }

        private double percentage;
        private string loadingText;
        private bool failed;

        protected override void OnInitialized()
        {
            loadingText = _myResource["Msg_Preparing"].Value;
            _refreshService.RefreshRequested += Refresh;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (!firstRender)
                return;

            // The stored database is brought up to date before any content is read.
            await _migrationManager.ExecuteMigrationScripts();
            // Nothing is installed until a content version has been stored.
            var isAppEmpty = await _contentRepository.GetVersionDateByIdAsync() == null;
            var installed = await _contentService.InstantiateContentAsync(isAppEmpty);
            if (isAppEmpty && !installed)
            {
                failed = true;
                await InvokeAsync(StateHasChanged);
                return;
            }

            // The tour sets "IsAppOpened" when it is closed, so it is shown once.
            var tourSeen = await _localStorage.ContainKeyAsync("IsAppOpened");
            var hasTour = !string.IsNullOrEmpty(await _contentRepository.GetSettingsForKeyAsync("Onboarding"));
            _navigationManager.NavigateTo(!tourSeen && hasTour ? "/Onboarding" : "home", false, false);
        }

        private void Refresh()
        {
            percentage = _refreshService.Percentage;
            loadingText = _myResource[percentage < 0.25 ? "Msg_Preparing" : percentage < 0.75 ? "Msg_LoadingContent" : "Msg_Nearly"].Value;
            InvokeAsync(StateHasChanged);
        }

        public void Dispose() => _refreshService.RefreshRequested -= Refresh;
    }
}
