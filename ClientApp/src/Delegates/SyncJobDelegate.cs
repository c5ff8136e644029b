/*
 * A Shiny background job whose Run decides whether a content sync is due, based on the time held
 * in LastRunUtc.
 */
using TalsaFen.Core.Services.Interfaces;
using Shiny;
using Shiny.Jobs;

namespace ClientApp.Delegates;

public class SyncJobDelegate : Job
{
    private readonly IContentService _contentService;

    public SyncJobDelegate(
        Microsoft.Extensions.Logging.ILogger<SyncJobDelegate> logger,
        IContentService contentService) : base(logger)
    {
        _contentService = contentService;
    }

    private DateTime? lastRunUtc;

    public DateTime? LastRunUtc
    {
        get => this.lastRunUtc;
        // The write goes through the base class's Set helper rather than a plain field assignment,
        // so the base class sees the change.
        set => this.Set(ref this.lastRunUtc, value);
    }

    protected override async Task Run(CancellationToken cancelToken)
    {
        bool shallSync = false;
        // 60 seconds
        if (this.LastRunUtc is null)
        {
            shallSync = true;
        }
        else if (DateTime.UtcNow > this.LastRunUtc?.AddMinutes(1))
        {
            shallSync = true;
        }

      
    }
}
