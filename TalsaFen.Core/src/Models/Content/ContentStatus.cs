namespace TalsaFen.Core.Models.Content;

/// <summary>
/// How far a publication's content is on this device.
/// </summary>
public enum ContentStatus
{
    None,
    Installing,
    Downloaded
}
