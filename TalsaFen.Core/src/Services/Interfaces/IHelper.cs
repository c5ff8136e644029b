/*
 * UI helper contract for email, styling, offline checks and external links. RedirectToEmail
 * receives the caller's NavigationManager and MudBlazor ISnackbar as arguments.
 */
using MudBlazor;
using Microsoft.AspNetCore.Components;
using TalsaFen.Core.Models.Help;
using System.Net.Http;

namespace TalsaFen.Core.Services.Interfaces;

public interface IHelper
{
    Task RedirectToEmail(string email, NavigationManager _navigationManager, ISnackbar _snackbar);
    Task SetGlobalStyle();
    Task SetLoaderStyle();
    Task ComposeEmail(SupportDetails supportDetails);
    Task<bool> CheckOfflineBehaviour(string issueId);
    void RedirectToExternalBrowser(string url);
}
