/*
 * A section: its folder and its image.
 */
namespace TalsaFen.Core.Models.AppStructure;

public class SectionModel
{
    public FolderModel Folder { get; set; }
    public ImageModel Image { get; set; }
}
