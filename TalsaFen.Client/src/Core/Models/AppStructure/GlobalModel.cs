namespace TalsaFen.Core.Models.AppStructure;

/// <summary>
/// Navigation state shared by the screens for the app's lifetime (one instance).
/// </summary>
public class GlobalModel
{
    /// <summary>Page to return to after a close or a login.</summary>
    public string CurrentUri { get; set; }
    public string PreviousUri { get; set; }
    /// <summary>External address to show once in the policy page.</summary>
    public string SpecialUri { get; set; }
    public string SelectedPublicationId { get; set; }
    public string HeaderName { get; set; }
}
