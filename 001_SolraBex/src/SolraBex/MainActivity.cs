/*
 * Android launcher activity hosting the MAUI app. OnCreate runs base setup, makes the window full
 * screen by API level through SetWindowLayout, hides the status bar, sets its look from the app
 * theme on Android 11 and later, and on non-phone devices opens the overlay permission screen when
 * that permission is missing.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidX.Core.View;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Android.Provider;
using Android.Net;
using Microsoft.Maui.Devices;


namespace SolraBex
{
    /// <summary>
    /// The listed configuration changes go to this running activity instead of making Android
    /// destroy and recreate it; SingleInstance keeps one instance alone in its task.
    /// </summary>
    [Activity(Theme = "@style/SplashTheme", MainLauncher = true, LaunchMode = LaunchMode.SingleInstance, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
    public class MainActivity : MauiAppCompatActivity
    {
        void SetWindowLayout()
        {
            if (Window != null)
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
                {
                    // The controller is read before edge-to-edge is set and may be null, hence the
                    // check below.
                    var insetsController = Window.InsetsController;
                    Window.SetDecorFitsSystemWindows(false);

                    // Android 11+ sets full screen
                    Window.SetFlags(Android.Views.WindowManagerFlags.Fullscreen, Android.Views.WindowManagerFlags.Fullscreen);

                    if (insetsController != null)
                    {
                        // Hides the keyboard and navigation bar
                        insetsController.Hide(Android.Views.WindowInsets.Type.Ime());
                        insetsController.Hide(Android.Views.WindowInsets.Type.NavigationBars());
                    }
                }
                else
                {
                    //Android version < 11 sets full screen
                    Window.SetFlags(Android.Views.WindowManagerFlags.Fullscreen, Android.Views.WindowManagerFlags.Fullscreen);
                    // Before Android 11 the older visibility flags do the same job;
                    // ImmersiveSticky lets swiped-in bars hide again by themselves. The cast is
                    // needed because the property is typed as StatusBarVisibility.
                    Window.DecorView.SystemUiVisibility = (Android.Views.StatusBarVisibility)(Android.Views.SystemUiFlags.LayoutStable
                        | Android.Views.SystemUiFlags.LayoutHideNavigation
                        | Android.Views.SystemUiFlags.HideNavigation
                        | Android.Views.SystemUiFlags.Fullscreen
                        | Android.Views.SystemUiFlags.LowProfile
                        | Android.Views.SystemUiFlags.Immersive
                        | Android.Views.SystemUiFlags.ImmersiveSticky);
                }
            }
        }

        protected override void OnCreate(Bundle? savedInstanceState)
        {
            // Base setup must run first so Window and the MAUI content exist before they are
            // changed.
            base.OnCreate(savedInstanceState);

            SetWindowLayout();

            WindowCompat.SetDecorFitsSystemWindows(Window, false);
            WindowCompat.GetInsetsController(Window, Window.DecorView).Hide(WindowInsetsCompat.Type.StatusBars());

            //change status bar color based on theme
            if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
            {
                //set status bar text color, light theme = light background, black text, and vice versa
                if(AppInfo.Current.RequestedTheme == AppTheme.Light)
                {
                    // A value equal to the mask sets LightStatusBars, giving dark status bar
                    // icons; the null-conditional skips this when no controller exists.
                    Window.InsetsController?.SetSystemBarsAppearance((int)Android.Views.WindowInsetsControllerAppearance.LightStatusBars, (int)Android.Views.WindowInsetsControllerAppearance.LightStatusBars);
                    Window.SetStatusBarColor(Android.Graphics.Color.White);
                }
                else
                {
                    // Value 0 with the same mask clears the flag, giving light icons on black.
                    Window.InsetsController?.SetSystemBarsAppearance(0, (int)Android.Views.WindowInsetsControllerAppearance.LightStatusBars);
                    Window.SetStatusBarColor(Android.Graphics.Color.Black);
                }
            }

            //request the overlay permission on non-phone devices
            if (DeviceInfo.Current.Idiom != DeviceIdiom.Phone)
            {
                if (!Settings.CanDrawOverlays(Android.App.Application.Context))
                {
                    // The package: URI opens the overlay setting for this app; NewTask is required
                    // because the activity is started from the application context.
                    var intent = new Intent(Android.Provider.Settings.ActionManageOverlayPermission, Android.Net.Uri.Parse("package:" + Android.App.Application.Context.PackageName));
                    intent.AddFlags(ActivityFlags.NewTask);
                    Android.App.Application.Context.StartActivity(intent);
                }
            }
        }
    }
}
