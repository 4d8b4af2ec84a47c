// Stand-in for the platform host's services. MAUI's net10.0 build is a reference build whose
// MainThread, FileSystem and dispatcher throw or do nothing, so this gives them one "main" thread
// that runs posted work in order (with its own dispatcher and timers) and a cache and app-data
// folder under a temp directory. MainThread.SetCustomImplementation and FileSystem.SetCurrent
// are internal to MAUI, so they are called by reflection.
using System.Collections.Concurrent;
using System.Reflection;
using Microsoft.Maui.Dispatching;

namespace SolraBex.Host
{
    public static class PlatformServices
    {
        static readonly object gate = new();
        static MainThreadContext mainThread;

        /// <summary>
        /// The folder under which the cache and app-data folders lie.
        /// </summary>
        public static string RootFolder { get; private set; }

        /// <summary>
        /// Sets the services once; later calls do nothing.
        /// </summary>
        public static void Start()
        {
            lock (gate)
            {
                if (mainThread != null)
                    return;
                RootFolder = Path.Combine(Path.GetTempPath(), "solrabex-host-" + Environment.ProcessId);
                var files = new FolderFileSystem(RootFolder);
                typeof(FileSystem).GetMethod("SetCurrent", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
                    .Invoke(null, new object[] { files });
                mainThread = new MainThreadContext();
                typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
                    .Invoke(null, new object[] { (Func<bool>)(() => mainThread.IsCurrent), (Action<Action>)(a => mainThread.Post(_ => a(), null)) });
                DispatcherProvider.SetCurrent(new MainThreadDispatcherProvider(mainThread));
            }
        }

        /// <summary>
        /// Runs work on the main thread and waits for its end.
        /// </summary>
        public static Task<T> RunOnMainThreadAsync<T>(Func<Task<T>> work)
        {
            Start();
            return MainThread.InvokeOnMainThreadAsync(work);
        }

        public static Task RunOnMainThreadAsync(Func<Task> work)
        {
            Start();
            return MainThread.InvokeOnMainThreadAsync(work);
        }

        sealed class FolderFileSystem : IFileSystem
        {
            public FolderFileSystem(string root)
            {
                CacheDirectory = Directory.CreateDirectory(Path.Combine(root, "cache")).FullName;
                AppDataDirectory = Directory.CreateDirectory(Path.Combine(root, "appdata")).FullName;
            }

            public string CacheDirectory { get; }
            public string AppDataDirectory { get; }

            public Task<Stream> OpenAppPackageFileAsync(string filename) =>
                Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));

            public Task<bool> AppPackageFileExistsAsync(string filename) =>
                Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
        }

        /// <summary>
        /// One thread that runs posted callbacks in order, with itself as the synchronization
        /// context, so awaits on it come back to it.
        /// </summary>
        sealed class MainThreadContext : SynchronizationContext
        {
            readonly BlockingCollection<(SendOrPostCallback, object)> queue = new();
            readonly Thread thread;

            public MainThreadContext()
            {
                thread = new Thread(() =>
                {
                    SetSynchronizationContext(this);
                    foreach (var (callback, state) in queue.GetConsumingEnumerable())
                    {
                        try { callback(state); }
                        catch (Exception ex) { Console.Error.WriteLine($"Unhandled on main thread: {ex}"); }
                    }
                }) { IsBackground = true, Name = "Main thread" };
                thread.Start();
            }

            public bool IsCurrent => Thread.CurrentThread == thread;

            public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsCurrent) { d(state); return; }
                using var done = new ManualResetEventSlim();
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }

            public override SynchronizationContext CreateCopy() => this;
        }

        sealed class MainThreadDispatcherProvider(MainThreadContext context) : IDispatcherProvider
        {
            readonly MainThreadDispatcher dispatcher = new(context);
            public IDispatcher GetForCurrentThread() => dispatcher;
        }

        sealed class MainThreadDispatcher(MainThreadContext context) : IDispatcher
        {
            public bool IsDispatchRequired => !context.IsCurrent;

            public bool Dispatch(Action action)
            {
                context.Post(_ => action(), null);
                return true;
            }

            public bool DispatchDelayed(TimeSpan delay, Action action)
            {
                _ = Task.Delay(delay).ContinueWith(_ => Dispatch(action));
                return true;
            }

            public IDispatcherTimer CreateTimer() => new MainThreadTimer(this);
        }

        sealed class MainThreadTimer(MainThreadDispatcher dispatcher) : IDispatcherTimer
        {
            Timer timer;

            public TimeSpan Interval { get; set; }
            public bool IsRepeating { get; set; } = true;
            public bool IsRunning => timer != null;
            public event EventHandler Tick;

            public void Start()
            {
                Stop();
                timer = new Timer(_ => dispatcher.Dispatch(() =>
                {
                    if (!IsRepeating)
                        Stop();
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
}
