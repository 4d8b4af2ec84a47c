// Stand-in for the MAUI community toolkit's builder extensions (the toolkit package and its
// media-element package are not served here). The app calls both on its MauiAppBuilder; no view
// of the toolkit needs a handler here, and no in-build XAML has a media element, so both hand the
// builder back as it is.
namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;

        public static MauiAppBuilder UseMauiCommunityToolkitMediaElement(this MauiAppBuilder builder) => builder;
    }
}
