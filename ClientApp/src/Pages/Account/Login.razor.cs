using Microsoft.AspNetCore.Components;

namespace ClientApp.Pages.Account;

/// <summary>
/// The profile icon's sign-in address for the shared login form.
/// </summary>
[Route("/account/login")]
public class Login : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenComponent<TalsaFen.Client.Pages.Account.Login>(0);
        builder.CloseComponent();
    }
}
