/*
 * Windows entry point for the MAUI app: the constructor loads the XAML application resources, and
 * CreateMauiApp hands startup to MauiProgram.
 */
using static System.Net.Mime.MediaTypeNames;

using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml.Markup;
using WinRT.Interop;

using SyvaNia.Services;
using DravaRen.VML;
using DravaRen.Common;

namespace SolraBex.WinUI;

public partial class MainApplication : MauiWinUIApplication
{
    /// <summary>
    /// Created with the application object and held for its lifetime.
    /// </summary>
    MessengerManager _messengerManager = new MessengerManager();
    public MainApplication()
    {
        this.InitializeComponent();
    }

    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
