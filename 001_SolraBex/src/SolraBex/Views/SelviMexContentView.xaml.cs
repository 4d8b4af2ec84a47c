/*
 * Defines a MAUI content page whose constructor only loads its XAML-declared layout.
 */
using RensaTix.Controls;
using DravaRen.Helpers;
using Syncfusion.Maui.Barcode;
using System.Diagnostics.CodeAnalysis;

namespace SolraBex.Views;

public partial class SelviMexContentView : ContentPage
{
    public SelviMexContentView()
    {
        // Without this call the controls declared in XAML are never created.
        InitializeComponent();
    }
}
