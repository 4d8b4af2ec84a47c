/*
 * Android application class; the handle constructor lets the Android runtime create it, and
 * CreateMauiApp delegates setup to MauiProgram.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using DravaRen.Data;

namespace SolraBex;

[Application]
public class MainApplication : MauiApplication
{
    public MainApplication(IntPtr handle, JniHandleOwnership ownership)
        : base(handle, ownership)
    {
    }

    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
