namespace SolraBex.Views;

/// <summary>
/// Панель режима редактирования SelviMex: обложка, код объекта, заголовок,
/// аннотация, счётчики, автор и QR-код.
///
/// • Содержимое биндится на <c>CurrentSelviMexCoverViewModel</c>.
/// • Тап по затемнённому фону вызывает <c>NavigateCommand</c> с параметром
///   <c>ExitSelviMexEditPanel</c>.
/// • QR генерируется через <c>Syncfusion.Maui.Barcode.SfBarcodeGenerator</c>
///   из <c>MicroQRCode</c>; если привязка не срабатывает — показывает фолбэк-ссылку.
/// </summary>
public partial class SelviMexContentViewPanel : ContentView
{
    /// <summary>
    /// The panel takes its BindingContext from the parent; the card binds to
    /// CurrentSelviMexCoverViewModel and the backdrop tap to NavigateCommand.
    /// </summary>
    public SelviMexContentViewPanel()
    {
        // Builds the XAML tree; without it the panel renders empty and the backdrop tap does
        // nothing.
        InitializeComponent();
    }
}
