using TalsaFen.Core.Models.AppStructure;

namespace TalsaFen.Core.Models.Account;

/// <summary>
/// Articles changed on the server since the last update.
/// </summary>
public class UpdateArticleModel
{
    public List<ArticleModel> Articles { get; set; }
}
