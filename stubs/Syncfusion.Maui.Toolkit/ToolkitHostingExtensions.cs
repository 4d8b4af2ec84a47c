// Stand-in for the toolkit's hosting extension (the package is not served here). The app calls
// it on its MauiAppBuilder but uses none of the toolkit's controls, so it hands the builder back.
namespace Syncfusion.Maui.Toolkit.Hosting
{
    public static class ToolkitHostingExtensions
    {
        public static MauiAppBuilder ConfigureSyncfusionToolkit(this MauiAppBuilder builder) => builder;
    }
}
