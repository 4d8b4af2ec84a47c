/*
 * Code-behind for a XAML content view whose constructor only loads its markup.
 */
using System.Runtime.CompilerServices;
using Azure.Storage.Queues.Models;

namespace SolraBex.Views;

public partial class PELTAVIAObjetItemContainerView : ContentView
{
    public PELTAVIAObjetItemContainerView()
    {
        // Builds the controls declared in the paired XAML file.
        InitializeComponent();
    }
}
