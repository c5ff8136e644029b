using Microsoft.Extensions.Configuration;
using TalsaFen.Core.Models.Content;
using TalsaFen.Core.Models.Database;

namespace TalsaFen.Core.Services.Interfaces;

public static class ServiceExtensions
{
    /// <summary>
    /// The publications merged into this app, from the "MergedPublications" list in the settings.
    /// </summary>
    public static Task<IEnumerable<MergedPublications>> GetMergedPublicationsAsync(this IConfiguration configuration)
    {
        var publications = configuration.GetSection("MergedPublications").Get<List<MergedPublications>>() ?? [];
        return Task.FromResult<IEnumerable<MergedPublications>>(publications);
    }

    /// <summary>
    /// The publications whose content this app keeps up to date: the configured one, installed
    /// by the first start.
    /// </summary>
    public static IEnumerable<MergedPublications> GetActivePublications(this IAppConfig appConfig)
    {
        return [new MergedPublications { PublicationId = appConfig.PublicationId, Status = ContentStatus.Downloaded }];
    }

    extension(IAppConfig appConfig)
    {
        /// <summary>
        /// The content server's address, as ReptileCMSDomain.
        /// </summary>
        public string CysaVexDomain => appConfig.ReptileCMSDomain;
    }

    /// <summary>
    /// After an update: tells the home page to reload, then reports progress through refresh.
    /// </summary>
    public static void Refresh(this IContentService contentService, bool forceLoad, Func<Task> refresh)
    {
        contentService.CallBackRefreshContentAfterUpdateContent(forceLoad);
        _ = refresh?.Invoke();
    }
}
