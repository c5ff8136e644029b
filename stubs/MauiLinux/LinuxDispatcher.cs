// Stands in for MAUI's platform dispatcher: one "main" thread running queued work in order.
using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;

namespace MauiLinux;

public class LinuxDispatcher : IDispatcher, IDispatcherProvider
{
    readonly BlockingCollection<Action> queue = new();
    readonly Thread thread;

    public LinuxDispatcher()
    {
        thread = new Thread(Run) { IsBackground = true, Name = "MauiLinux main" };
        thread.Start();
    }

    void Run()
    {
        SynchronizationContext.SetSynchronizationContext(new Context(this));
        foreach (var action in queue.GetConsumingEnumerable())
        {
            try { action(); }
            catch (Exception e) { Console.Error.WriteLine("[MauiLinux] unhandled on main thread: " + e); }
        }
    }

    public bool IsDispatchRequired => Thread.CurrentThread != thread;

    public bool Dispatch(Action action)
    {
        queue.Add(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => Dispatch(action));
        return true;
    }

    public IDispatcherTimer CreateTimer() => new Timer(this);

    /// <summary>
    /// Any thread gets this one dispatcher, whereas MAUI gives null on a thread that has no
    /// dispatcher of its own.
    /// </summary>
    public IDispatcher GetForCurrentThread() => this;

    sealed class Context(LinuxDispatcher dispatcher) : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => dispatcher.Dispatch(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (!dispatcher.IsDispatchRequired) d(state);
            else dispatcher.DispatchAsync(() => d(state)).Wait();
        }

        public override SynchronizationContext CreateCopy() => this;
    }

    sealed class Timer(LinuxDispatcher dispatcher) : IDispatcherTimer
    {
        System.Threading.Timer timer;

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => timer != null;
        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            timer = new System.Threading.Timer(_ => dispatcher.Dispatch(() =>
            {
                if (!IsRunning) return;
                if (!IsRepeating) Stop();
                Tick?.Invoke(this, EventArgs.Empty);
            }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }
    }
}
