/*
 * Code-behind for a XAML content view whose markup defines its layout.
 */
using System.Runtime.CompilerServices;

namespace SolraBex.Views;

public partial class LicenseView : ContentView
{
	public LicenseView()
	{
		// Loads the paired XAML so its elements exist before use.
		InitializeComponent();
	}
}
