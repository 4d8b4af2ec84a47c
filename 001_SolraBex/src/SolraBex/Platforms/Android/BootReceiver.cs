/*
 * Launches MainActivity when the device finishes booting. The receiver is registered for the
 * boot-completed broadcast, rechecks the action, and logs any launch failure rather than
 * rethrowing it.
 */
using Android.App;
using Android.Content;
using Android.Util;
using SolraBex.Platforms.Android;

namespace SolraBex.Platforms.Android
{

    [BroadcastReceiver(Name = "com.dravaren.solrabex.BootReceiver", Exported = true, Enabled = true, DirectBootAware = true)]
    [IntentFilter(new[] { Intent.ActionBootCompleted })]
    public class BootReceiver : BroadcastReceiver
    {
        public override async void OnReceive(Context? context, Intent? intent)
        {
            // Any other action is ignored.
            if (intent?.Action != null && intent.Action.Equals(Intent.ActionBootCompleted))
            {
                try
                {
                    Log.Debug("BootReceiver", "Device booted, starting MainActivity with ActionBootCompleted.");

                    var mainIntent = new Intent(context, typeof(MainActivity));
                    // Starting an activity from a receiver's context, outside any activity task,
                    // requires the NewTask flag.
                    mainIntent.AddFlags(ActivityFlags.NewTask);
                    context.StartActivity(mainIntent);
                }
                catch (Exception ex)
                {
                    Log.Error("BootReceiver", $"Starting MainActivity after boot failed: {ex}");
                }
            }
        }
    }
}
