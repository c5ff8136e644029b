/*
 * An empty Blazor component that renders nothing and takes no parameters.
 */
using Microsoft.AspNetCore.Components;

namespace TalsaFen.Client.Pages
{
    public class TemplatePage : ComponentBase
    {
    }
}
