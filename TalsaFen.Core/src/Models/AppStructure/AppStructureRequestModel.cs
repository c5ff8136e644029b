/*
 * Asks for an app structure by id and content type; ContentRecieved may be left null.
 */
using TalsaFen.Core.Models.Enums;

namespace TalsaFen.Core.Models.AppStructure;

public class AppStructureRequestModel
{
    public string Id { get; set; }
    public ContentTypes ContentType { get; set; }
    public DateTime? ContentRecieved { get; set; }
}
