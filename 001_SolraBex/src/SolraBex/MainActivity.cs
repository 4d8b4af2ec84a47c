using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidX.Core.View;

namespace SolraBex;

/// <summary>
/// Listed configuration changes are handled in place, so rotation or density changes do not
/// recreate the activity.
/// </summary>
[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
public class MainActivity : MauiAppCompatActivity
{
    protected override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        // Lets content draw behind the system bars, so hiding the status bar leaves no empty
        // strip.
        Window.SetDecorFitsSystemWindows(false);
        WindowCompat.GetInsetsController(Window, Window.DecorView).Hide(WindowInsetsCompat.Type.StatusBars());
    }
}
