using Microsoft.Maui.LifecycleEvents;
using Microsoft.Windows.AppLifecycle;

namespace Microsoft.Maui.LifecycleEvents;

/// <summary>
/// The handler type registered and raised under nameof(OnAppInstanceActivated).
/// </summary>
public delegate void OnAppInstanceActivated(object? sender, Microsoft.Windows.AppLifecycle.AppActivationArguments e);

static class WindowsLifecycleExtensions
{
    /// <summary>
    /// An event handler for <see cref="Microsoft.Windows.AppLifecycle.AppInstance.Activated"/>.
    /// </summary>
    public static IWindowsLifecycleBuilder OnAppInstanceActivated(this IWindowsLifecycleBuilder builder, OnAppInstanceActivated handler)
    {
        // Registration and raising both use nameof(OnAppInstanceActivated) as the key, so renaming
        // one side silently stops the handler from firing.
        builder.AddEvent(nameof(OnAppInstanceActivated), handler);
        return builder;
    }

    /// <summary>
    /// Raises the event for <see cref="Microsoft.Windows.AppLifecycle.AppInstance.Activated"/>.
    /// </summary>
    public static void OnAppInstanceActivated(this ILifecycleEventService lifecycle, object sender, Microsoft.Windows.AppLifecycle.AppActivationArguments e) =>
        lifecycle.InvokeEvents<OnAppInstanceActivated>(nameof(OnAppInstanceActivated), del => del(sender, e));
}
