/*
 * Keeps the header's visibility flags in step with events raised by the web header and flyout
 * refresh services. Each event handler writes one flag through Set, which then schedules a
 * re-render. isAuthenticated is read from the repository once at start and again on every auth
 * event. Dispose undoes every subscription made in OnInitializedAsync, so the two lists must stay
 * matched.
 */
using Microsoft.AspNetCore.Components;
using TalsaFen.Core.RefreshServices.Interfaces;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Client.Shared
{
    /// <summary>
    /// Header of the browser front end. The pages tell it through IRefreshWebHeaderService which
    /// options to offer (contents menu, zoom, all publications, thumb nav) and which panel is open
    /// (contents, search, zoom); the burger opens the publications flyout.
    /// </summary>
    public partial class WebHeader : IDisposable
    {
        [Inject] private IRefreshWebHeaderService _refreshWebHeaderService { get; set; }
        [Inject] private IRefreshFlyoutMenuService _refreshFlyoutMenuService { get; set; }
        [Inject] private IContentService _contentService { get; set; }
        [Inject] private IContentRepository _contentRepository { get; set; }
        [Inject] private IAppConfig _appConfig { get; set; }
        [Inject] private NavigationManager _navigation { get; set; }

        /// <summary>
        /// Until an event says otherwise, the burger and thumb nav are shown and every other option
        /// and panel is hidden.
        /// </summary>
        private bool flyoutVisible, burgerVisible = true, contentOptionVisible, contentVisible, searchVisible;
        private bool zoomOptionVisible, zoomVisible, allPublicationOptionVisible, thumbNavVisible = true, isAuthenticated;
        private string headerImage;

        protected override async Task OnInitializedAsync()
        {
            headerImage = _appConfig.GetConfigurationValue<string>("HeaderImage");
            // All handlers are attached before the first await, so events raised while
            // authentication is being checked still reach this header.
            _refreshWebHeaderService.RefreshRequested += OnRefresh;
            _refreshWebHeaderService.RefreshContentRequested += OnContent;
            _refreshWebHeaderService.RefreshSearchRequested += OnSearch;
            _refreshWebHeaderService.RefreshZoomControlRequested += OnZoomControl;
            _refreshWebHeaderService.RefreshZoomOptionRequested += OnZoomOption;
            _refreshWebHeaderService.RefreshAllPublocationOptionRequested += OnAllPublications;
            _refreshWebHeaderService.RefreshThumbNavRequested += OnThumbNav;
            _refreshWebHeaderService.RefreshAuthValidationRequested += OnAuthValidation;
            _refreshFlyoutMenuService.RefreshRequested += ToggleFlyoutMenu;
            _refreshFlyoutMenuService.RefreshBurgerRequested += OnBurger;
            isAuthenticated = await _contentRepository.WebValidateAuthentication();
        }

        /// <summary>
        /// Events can arrive from other components, so the re-render is dispatched through
        /// InvokeAsync. Its task is not awaited.
        /// </summary>
        private void Set(Action change)
        {
            change();
            InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// RefreshRequested carries whether a publication's content is shown, and that decides
        /// whether the contents option appears.
        /// </summary>
        private void OnRefresh(bool inContent) => Set(() => contentOptionVisible = inContent);
        private void OnContent(bool open) => Set(() => contentVisible = open);
        private void OnSearch(bool open) => Set(() => searchVisible = open);
        private void OnZoomControl(bool open) => Set(() => zoomVisible = open);
        private void OnZoomOption(bool visible) => Set(() => zoomOptionVisible = visible);
        private void OnAllPublications(bool visible) => Set(() => allPublicationOptionVisible = visible);
        private void OnThumbNav(bool visible) => Set(() => thumbNavVisible = visible);
        private void OnBurger(bool visible) => Set(() => burgerVisible = visible);
        /// <summary>
        /// The event carries no value, so each one flips visibility. Two events in a row leave the
        /// flyout as it was.
        /// </summary>
        private void ToggleFlyoutMenu() => Set(() => flyoutVisible = !flyoutVisible);

        /// <summary>
        /// It is async void to fit the event's void signature, and it re-renders once the new
        /// authentication state is known.
        /// </summary>
        private async void OnAuthValidation()
        {
            isAuthenticated = await _contentRepository.WebValidateAuthentication();
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Navigates within the app without a forced reload. The false replace argument adds a new
        /// history entry.
        /// </summary>
        private void GoHome() => _navigation.NavigateTo("home", false, false);

        /// <summary>
        /// Passes null instead of a publication to the content service's home page refresh.
        /// </summary>
        private void ShowAllPublications() => _contentService.CallRefreshHomePageAfterPublicationChange(null);

        /// <summary>
        /// Removing the handlers stops the long-lived services from calling back into a disposed
        /// header.
        /// </summary>
        public void Dispose()
        {
            _refreshWebHeaderService.RefreshRequested -= OnRefresh;
            _refreshWebHeaderService.RefreshContentRequested -= OnContent;
            _refreshWebHeaderService.RefreshSearchRequested -= OnSearch;
            _refreshWebHeaderService.RefreshZoomControlRequested -= OnZoomControl;
            _refreshWebHeaderService.RefreshZoomOptionRequested -= OnZoomOption;
            _refreshWebHeaderService.RefreshAllPublocationOptionRequested -= OnAllPublications;
            _refreshWebHeaderService.RefreshThumbNavRequested -= OnThumbNav;
            _refreshWebHeaderService.RefreshAuthValidationRequested -= OnAuthValidation;
            _refreshFlyoutMenuService.RefreshRequested -= ToggleFlyoutMenu;
            _refreshFlyoutMenuService.RefreshBurgerRequested -= OnBurger;
        }
    }
}
