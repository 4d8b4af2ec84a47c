using CommunityToolkit.Maui;
using LocalizationResourceManager.Maui;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.LifecycleEvents;
using Syncfusion.Maui.Toolkit.Hosting;

namespace SolraBex;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .SetupLocalization(settings =>
            {
                settings.AddResource(SolraBex.Resources.Strings.AppResources.ResourceManager);
                settings.RestoreLatestCulture(false);                
            })
            .ConfigureMauiHandlers(handlers =>
            {  
           
            })
            .UseMauiApp<App>()
            .UseMauiCommunityToolkit()
            .UseMauiCommunityToolkitMediaElement()
            .ConfigureSyncfusionToolkit()
            .ConfigureFonts(fonts =>
            {
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");

                fonts.AddFont("Pretendard-Black.ttf", "PretendardBlack");
                fonts.AddFont("Pretendard-Bold.ttf", "PretendardBold");
                fonts.AddFont("Pretendard-ExtraBold.ttf", "PretendardExtraBold");
                fonts.AddFont("Pretendard-ExtraLight.ttf", "PretendardExtraLight");
                fonts.AddFont("Pretendard-Light.ttf", "PretendardLight");
                fonts.AddFont("Pretendard-Medium.ttf", "PretendardMedium");
                fonts.AddFont("Pretendard-Regular.ttf", "PretendardRegular");
                fonts.AddFont("Pretendard-SemiBold.ttf", "PretendardSemiBold");
                fonts.AddFont("Pretendard-Thin.ttf", "PretendardThin");

                fonts.AddFont("digital-7.ttf", "digital7");
                fonts.AddFont("FluentSystemIcons-Regular.ttf", "FluentUI");

            }).ConfigureLifecycleEvents(events =>
            {
#if WINDOWS
                events.AddWindows(windows => windows
                    .OnWindowCreated(window =>
                    {
                        window.ExtendsContentIntoTitleBar = false; // 타이틀바 없애려면 true
                        var presenter = (Microsoft.UI.Windowing.OverlappedPresenter)Microsoft.UI.Windowing
                        .AppWindow.GetFromWindowId(Microsoft.UI.Win32Interop.GetWindowIdFromWindow(WinRT.Interop.WindowNative.GetWindowHandle(window)))
                        .Presenter;
                        presenter.Maximize();
                        presenter.IsAlwaysOnTop = true;
                        presenter.SetBorderAndTitleBar(false, false);
                    })
                    // The first launch comes here; later launches are redirected to this instance (WinUI/App.xaml.cs).
                    .OnLaunched(static (_, args) => HandleAppActions(args.Arguments))
                    .OnAppInstanceActivated(static (_, args) => HandleAppActions((args.Data as Windows.ApplicationModel.Activation.ILaunchActivatedEventArgs)?.Arguments)));
#endif
            });

#if WINDOWS
        builder.Services.AddSingleton<Services.IImageResizer, Platforms.Windows.ImageResizer>();
#else
        builder.Services.AddSingleton<Services.IImageResizer, DravaRen.Helpers.SCUtility.ImageResizer>();
#endif

        return builder.Build();
    }

    static void HandleAppActions(string arguments) =>
      HandleAppAction(Microsoft.Maui.ApplicationModel.AppActionsHelper.GetAppActionId(arguments));

    static void HandleAppActions(Microsoft.Maui.ApplicationModel.AppAction appAction) =>
        HandleAppAction(appAction.Id);

    static void HandleAppAction(string appActionId)
    {
        if (appActionId == null || Application.Current is not App app)
            return;

        foreach (var window in app.Windows)
        {
            if (window.Page is Page p)
            {
                if (p is Shell sh)
                    p = sh.CurrentPage;

                p.Dispatcher.DispatchAsync(async () =>
                {
                    // Kept as AppActionsActivity keeps it on Android.
                    Preferences.Set("LaunchAppActionId", appActionId);
                });
            }
        }
    }
}
