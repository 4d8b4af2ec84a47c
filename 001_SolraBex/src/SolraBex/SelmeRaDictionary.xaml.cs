using CommunityToolkit.Maui.Converters;
using DravaRen.Helpers;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Colors = Microsoft.Maui.Graphics.Colors;

namespace SolraBex;

public partial class SelmeRaDictionary : ResourceDictionary
{
    /// <summary>
    /// Resources are registered in code rather than parsed from XAML, so every key is present as
    /// soon as the dictionary is constructed.
    /// </summary>
    public SelmeRaDictionary()
    {
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        Add("SelviMexCornerRadius", 6d);

        Add("SelviMexTitle", CreateLabelStyle(14d, 1.38, Colors.White, FontAttributes.Bold));
        Add("SelviMexCaption", CreateLabelStyle(18d, 1d, Colors.White, FontAttributes.Bold));
        Add("SelviMexCollectionTitle", CreateLabelStyle(24d, 1d, Colors.White, FontAttributes.Bold));
        Add("SelviMexCollectionAbstract", CreateLabelStyle(14d, 1d, Colors.White, FontAttributes.None));
        Add("SelviMexAbstract", CreateLabelStyle(11d, 1.1, Colors.DarkGray, FontAttributes.None));
        Add("SelviMexDate", CreateLabelStyle(11d, 1.1, Colors.DarkGray, FontAttributes.Italic));
        Add("SelviMexAuthor", CreateLabelStyle(12d, 1.1, Colors.White, FontAttributes.None));

        Add("InvertedBoolConverter", new InvertedBoolConverter());
        Add("IsNotNullOrEmptyConverter", new IsStringNotNullOrEmptyConverter());
        Add("IsObjectNotNullOrEmptyConverter", new IsNotNullConverter());
        Add("axiobjetcodevalueconverter", new ReadablePELTAVIAObjetCodeValueConverter());

        Add("SelviMexCoverTemplate", new DataTemplate(LoadBookCoverTemplate));
        Add("SelviMexCoverHorModeTemplate", new DataTemplate(LoadBookCoverHorModeTemplate));
        Add("SelviMexCoverHorizontialTemplate", new DataTemplate(LoadBookCoverHorizontialTemplate));
        Add("GenericComboBoxTemplate", new DataTemplate(LoadGenericComboBoxTemplate));
    }

    /// <summary>
    /// Each call builds a new implicit-free Style, so keyed label styles share no setters; line
    /// height is a multiplier, e.g. 1.38 on 14pt text.
    /// </summary>
    private static Style CreateLabelStyle(double fontSize, double lineHeight, Color textColor, FontAttributes fontAttributes)
    {
        var style = new Style(typeof(Label));
        style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = fontSize });
        style.Setters.Add(new Setter { Property = Label.LineHeightProperty, Value = lineHeight });
        style.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = textColor });
        style.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = fontAttributes });
        return style;
    }
}
