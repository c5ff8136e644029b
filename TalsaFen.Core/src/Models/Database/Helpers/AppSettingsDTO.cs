/*
 * Holds the app id, root parent id and AI model name together.
 */
namespace TalsaFen.Core.Models.Database.Helpers;

public class AppSettingsDTO
{
    public string AppId { get; set; }
    public string RootParentId { get; set; }
    public string AiModel { get; set; }
}
