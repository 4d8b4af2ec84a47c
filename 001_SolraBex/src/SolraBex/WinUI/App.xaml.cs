using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Shapes;
using Windows.ApplicationModel.Activation;
using Windows.Foundation;
using Windows.Foundation.Collections;
using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.Maui;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Controls;
using Microsoft.UI.Xaml.Markup; // For IXamlMetadataProvider
using Microsoft.Extensions.Logging;
using Microsoft.Windows.AppLifecycle;
using System.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.LifecycleEvents;
using System.Runtime.CompilerServices;


namespace SolraBex.WinUI;

/// <summary>
/// Provides application-specific behavior to supplement the default Application class.
/// </summary>
public partial class App : MauiWinUIApplication, IXamlMetadataProvider
{
    /// <summary>
    /// Initializes the singleton application object.  This is the first line of authored code
    /// executed, and as such is the logical equivalent of main() or WinMain().
    /// </summary>
    public App()
    {
        // Every launch uses this shared key, and only the first process to register becomes
        // current.
        var instance = AppInstance.FindOrRegisterForKey("AXICPRCuratorApp");
        if (!instance.IsCurrent)
        {
            // A later launch hands its activation to the running copy and kills itself, so
            // InitializeComponent never runs in it.
            var args = AppInstance.GetCurrent().GetActivatedEventArgs();
            // Blocking here makes the redirect finish before the process is killed.
            instance.RedirectActivationToAsync(args).GetAwaiter().GetResult();

            Process.GetCurrentProcess().Kill();
            return;
        }

        // Redirected launches arrive here in the running copy and go on to the MAUI lifecycle
        // handlers.
        instance.Activated += OnAppInstanceActivated;
        this.InitializeComponent();
    }

    private void OnAppInstanceActivated(object? sender, AppActivationArguments e)
    {
        this.Services.GetRequiredService<ILifecycleEventService>().OnAppInstanceActivated(sender, e);
    }

    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
