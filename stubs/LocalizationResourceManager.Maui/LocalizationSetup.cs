// Stand-in for the localization resource manager package's set-up (not served here): the members
// MauiProgram calls. SetupLocalization collects the resource managers the settings add, restores
// the culture last saved in Preferences when asked to, and registers the manager, which looks a
// key up in those resources for the current UI culture.
using System.Globalization;
using System.Resources;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Storage;

namespace LocalizationResourceManager.Maui
{
    public interface ILocalizationSettings
    {
        void AddResource(ResourceManager resource);

        void RestoreLatestCulture(bool restore);
    }

    public class LocalizationManager : ILocalizationSettings
    {
        public const string LatestCultureKey = "LocalizationManager.LatestCulture";

        readonly List<ResourceManager> resources = new();
        bool restoreLatestCulture;

        public void AddResource(ResourceManager resource) => resources.Add(resource);

        public void RestoreLatestCulture(bool restore) => restoreLatestCulture = restore;

        public CultureInfo CurrentCulture { get; private set; } = CultureInfo.CurrentUICulture;

        public string this[string key] =>
            resources.Select(r => r.GetString(key, CurrentCulture)).FirstOrDefault(s => s != null) ?? key;

        internal void Start()
        {
            string latest = restoreLatestCulture ? Preferences.Default.Get<string>(LatestCultureKey, null) : null;
            if (!string.IsNullOrEmpty(latest))
                CultureInfo.CurrentUICulture = CultureInfo.DefaultThreadCurrentUICulture = CurrentCulture = new CultureInfo(latest);
        }
    }

    public static class LocalizationBuilderExtensions
    {
        public static MauiAppBuilder SetupLocalization(this MauiAppBuilder builder, Action<ILocalizationSettings> configure)
        {
            var manager = new LocalizationManager();
            configure(manager);
            manager.Start();
            builder.Services.AddSingleton(manager);
            return builder;
        }
    }
}
