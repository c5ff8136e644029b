/*
 * Per-app settings: application and publication ids, the AI model name and the content type.
 */
using TalsaFen.Core.Models.Enums;

namespace TalsaFen.Core.Models.Account;

public class AppSettingsModel
{
    public string ApplicationId { get; set; }
    public string PublicationId { get; set; }
    public string AIModel { get; set; }
    public ContentTypes ContentType { get; set; }
}
