using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using AndroidX.CoordinatorLayout.Widget;
using Google.Android.Material.FloatingActionButton;
using Google.Android.Material.Snackbar;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
// The layout ids come from the app's generated Resource class (root namespace); Microsoft.Maui and
// Microsoft.Maui.Controls each have a Resource class of their own.
using Resource = SolraBex.Resource;

namespace SelviMex;
[Activity(Label = "Home", Theme = "@style/Maui.SplashTheme", LaunchMode = LaunchMode.SingleInstance, Exported = true)]
// Opened by solrabex://XE_APP_ACTIONS-<id in Base64>; OnCreate reads the id from the host.
[IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "solrabex")]
public class AppActionsActivity : MauiAppCompatActivity
{

	protected override void OnCreate(Bundle? savedInstanceState)
	{
		base.OnCreate(savedInstanceState);
		// The action id is read from the host part of the launch URI; a launch without data stores
		// nothing.
		string? actionId = AppActionsHelper.GetAppActionId(Intent?.Data?.Host);
		if (actionId != null)
		{
			// Saved in preferences under "LaunchAppActionId", so it persists past this activity
			// and is overwritten only by the next launch that carries an action.
			Preferences.Set("LaunchAppActionId", actionId);
		}
		SetContentView(Resource.Layout.CustomLayout);

	}

	protected override void OnPostCreate(Bundle? savedInstanceState)
	{
		base.OnPostCreate(savedInstanceState);
	}


	public override bool OnCreateOptionsMenu(IMenu menu)
	{
		// Returning true lets the menu display even though no items are added.
		return true;
	}
}
