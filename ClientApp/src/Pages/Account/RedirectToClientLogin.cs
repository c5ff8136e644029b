using Microsoft.AspNetCore.Components;

namespace ClientApp.Pages.Account;

/// <summary>
/// No route; Main shows it to a signed-out user on a page that needs authorization, and it sends
/// them to the sign-in page.
/// </summary>
public class RedirectToClientLogin : ComponentBase
{
    [Inject] NavigationManager _navigationManager { get; set; }

    protected override void OnInitialized() => _navigationManager.NavigateTo("/ClientLogin", false, false);
}
