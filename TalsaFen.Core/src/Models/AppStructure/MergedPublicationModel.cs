/*
 * A publication merged under a parent publication, with a display name, a hex colour, an order and
 * a numeric content type.
 */
namespace TalsaFen.Core.Models.AppStructure;

public class MergedPublicationModel
{
    public Guid Id { get; set; }
    public string ParentPublicationId { get; set; }
    public string PublicationId { get; set; }
    public string Name { get; set; }
    public string HexColor { get; set; }
    public int Order { get; set; }
    public int ContentType { get; set; }
}
