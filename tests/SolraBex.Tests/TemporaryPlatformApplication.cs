// TEMPORARY: gives IPlatformApplication.Current an image resizer until the host stand-in's start
// (MauiProgram.CreateMauiApp) is on main; to be removed then.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;

namespace SolraBex.Tests
{
    public static class TemporaryPlatformApplication
    {
        static readonly object gate = new();

        public static void Start()
        {
            lock (gate)
                IPlatformApplication.Current ??= new App();
        }

        class App : IPlatformApplication
        {
            public IServiceProvider Services { get; } = new ServiceCollection()
                .AddSingleton<SolraBex.Services.IImageResizer, DravaRen.Helpers.SCUtility.ImageResizer>().BuildServiceProvider();
            public IApplication Application => null;
        }
    }
}
