/*
 * Scrolls the cover grid when a ViewActionMessage arrives: the handler finds the item whose Guid
 * matches the message option in the bound view model and scrolls it to the start on the main
 * thread.
 */
using SolraBex.ViewModel;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.ApplicationModel;

namespace SolraBex.Views;

public partial class UIMainViewPanel : ContentView
{
	public UIMainViewPanel()
	{
		InitializeComponent();
		// The page's timer sends the next cover to show; the grid scrolls to it.
		WeakReferenceMessenger.Default.Register<ViewActionMessage>(this, (r, m) => ((UIMainViewPanel)r).ScrollToCover(m.Value));
	}

	private async void ScrollToCover(CommandParamData msg)
	{
		// Messages with an empty option, another binding context or an unknown Guid are ignored.
		if (this.BindingContext is SelmeRaMainPageViewModel model && !string.IsNullOrEmpty(msg.CommandParamOption))
		{
			var item = model.PELTAVIAObjetItems.FirstOrDefault(x => x.Guid == msg.CommandParamOption);
			if (item != null)
			{
				MainThread.BeginInvokeOnMainThread(async () =>
				{
					await Task.Delay(100);
					await Task.Yield();

					// Animates only when CommandSubParam is exactly "Animated".
					this.collectionView.ScrollTo(item, null, ScrollToPosition.Start, animate: msg.CommandSubParam == "Animated");

					await Task.Delay(100);
					await Task.Yield();
				});
			}
		}
	}
}
