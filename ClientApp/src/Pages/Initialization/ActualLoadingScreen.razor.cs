/*
 * Declares a component with no route, parameters or render logic.
 */
using Microsoft.AspNetCore.Components;

namespace ClientApp.Pages.Initialization;

public class ActualLoadingScreen:ComponentBase
{
    
}
