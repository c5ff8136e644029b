using Microsoft.AspNetCore.Components;
using SQLite;

namespace TalsaFen.Core.Models.Database;

public class Image
{
    [PrimaryKey]
    public string Id { get; set; }
    public string ParentId { get; set; }
    public string Source { get; set; }
    public string Caption { get; set; }
    public string Location { get; set; }
    public string DeletedTimeStamp { get; set; }
    public string UpdatedTimeStamp { get; set; }

    /// <summary>
    /// The rendered img element, kept while a gallery shows the image.
    /// </summary>
    [Ignore]
    public ElementReference imageRef { get; set; }
}
