// Stands in for Shiny.Jobs and Shiny.Hosting.Maui: registered jobs run when IJobManager.Run is called
// (there is no OS scheduler here).
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Hosting;
using Shiny.Jobs;

namespace Shiny
{
    public abstract class NotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool Set<T>(ref T property, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(property, value)) return false;
            property = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}

namespace Shiny.Jobs
{
    public record JobInfo(string Identifier, Type JobType, bool RunOnForeground = false);

    public interface IJob
    {
        Task Run(JobInfo jobInfo, CancellationToken cancelToken);
    }

    public abstract class Job(ILogger logger) : NotifyPropertyChanged, IJob
    {
        protected ILogger Logger { get; } = logger;
        protected JobInfo JobInfo { get; private set; }

        public Task Run(JobInfo jobInfo, CancellationToken cancelToken)
        {
            JobInfo = jobInfo;
            return Run(cancelToken);
        }

        protected abstract Task Run(CancellationToken cancelToken);
    }

    public interface IJobManager
    {
        IReadOnlyList<JobInfo> GetJobs();
        Task Run(string identifier, CancellationToken cancelToken = default);
    }

    public class JobManager(IServiceProvider services, IEnumerable<JobInfo> jobs) : IJobManager
    {
        public IReadOnlyList<JobInfo> GetJobs() => jobs.ToList();

        public async Task Run(string identifier, CancellationToken cancelToken = default)
        {
            var info = jobs.First(j => j.Identifier == identifier);
            using var scope = services.CreateScope();
            var job = (IJob)ActivatorUtilities.CreateInstance(scope.ServiceProvider, info.JobType);
            await job.Run(info, cancelToken);
            Console.WriteLine($"[Shiny] job {identifier} ran");
        }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class ShinyJobsExtensions
    {
        public static IServiceCollection AddJob(this IServiceCollection services, Type jobType, string identifier = null, bool runInForeground = false)
        {
            services.TryAddSingleton<IJobManager, JobManager>();
            return services.AddSingleton(new JobInfo(identifier ?? jobType.FullName, jobType, runInForeground));
        }
    }
}

namespace Shiny
{
    public static class ShinyMauiExtensions
    {
        public static MauiAppBuilder UseShiny(this MauiAppBuilder builder)
        {
            // UseShiny here only registers the job manager, where Shiny's own sets up its hosting;
            // jobs run only when Run is called, never on a schedule.
            builder.Services.TryAddSingleton<IJobManager, JobManager>();
            return builder;
        }
    }
}
