/*
 * Builds a resource dictionary in code that holds a corner radius, seven label styles, four value
 * converters and four data templates, each under a string key. CreateLabelStyle makes the label
 * styles. Three of the templates share CreateBookCover and differ only in orientation, plus a
 * fixed width for one of them. CreateBookCover reads the label styles back from this same
 * dictionary by key, so those entries must be present whenever a cover template is instantiated.
 * Each card binds its text, images, selection overlay, tap commands and loaded command to a
 * SelviMexCoverViewModel.
 */
using CommunityToolkit.Maui.Converters;
using DravaRen.Helpers;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using RensaTix.Controls;
using SolraBex.ViewModel;
using Colors = Microsoft.Maui.Graphics.Colors;

namespace SolraBex;

public partial class SelmeRaDictionary : ResourceDictionary
{
    public SelmeRaDictionary()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The styles are added before the templates. The DataTemplate factories run later, when a list
    /// builds an item, and only then read the styles back through this[...].
    /// </summary>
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
        Add("SelviMexCoverHorizontialTemplate", new DataTemplate(LoadBookCoverHorizontalTemplate));
        Add("GenericComboBoxTemplate", new DataTemplate(LoadGenericComboBoxTemplate));
    }

    /// <summary>
    /// The cover card of the book grid: the cover above its title, abstract, author, date, kind
    /// and counts. A tap sends the item's Command with its CommandParam, a secondary tap its
    /// MenuCommand with MoreMenuCommandParam, and Loaded runs the item's LoadedCommand.
    /// </summary>
    private object LoadBookCoverTemplate() => CreateBookCover(StackOrientation.Vertical);

    /// <summary>
    /// The cover card laid out as a row: the cover left of its text.
    /// </summary>
    private object LoadBookCoverHorModeTemplate() => CreateBookCover(StackOrientation.Horizontal);

    /// <summary>
    /// The row card at a fixed width, for a list that scrolls sideways.
    /// </summary>
    private object LoadBookCoverHorizontalTemplate()
    {
        // Starts from the row layout and pins the width at 360, so every card in the sideways list
        // has the same width.
        var card = CreateBookCover(StackOrientation.Horizontal);
        card.WidthRequest = 360;
        return card;
    }

    /// <summary>
    /// One line of text per combo-box item.
    /// </summary>
    private object LoadGenericComboBoxTemplate()
    {
        var label = new Label { Padding = new Thickness(8, 4), TextColor = Colors.White };
        // The "." path binds the label to the item itself, so the label shows the item's string
        // form.
        label.SetBinding(Label.TextProperty, ".");
        return label;
    }

    private Grid CreateBookCover(StackOrientation orientation)
    {
        // Builds a tail-truncating label bound to path. The style argument is a key into this
        // dictionary, and creation fails if the key is missing or its value is not a Style.
        Label Text(string path, string style)
        {
            var label = new Label { Style = (Style)this[style], LineBreakMode = LineBreakMode.TailTruncation };
            label.SetBinding(Label.TextProperty, path);
            return label;
        }
        // When bound is true, path is a binding path on the view model. When it is false, path is
        // used directly as the image source, as for the fixed view and like icons.
        Image Picture(string path, double size, bool bound = true)
        {
            var image = new Image { WidthRequest = size, HeightRequest = size, Aspect = Aspect.AspectFill };
            if (bound)
                image.SetBinding(Image.SourceProperty, path);
            else
                image.Source = path;
            return image;
        }

        var coverImage = new Image { Aspect = Aspect.AspectFill, IsOpaque = true };
        coverImage.SetBinding(Image.SourceProperty, nameof(SelviMexCoverViewModel.CoverImage));
        var cover = new Grid { Children = { coverImage } };
        cover.Behaviors.Add(new AspectRatioBehavior { Ratio = 1 });

        var text = new VerticalStackLayout
        {
            Padding = new Thickness(6),
            Spacing = 2,
            Children =
            {
                Text(nameof(SelviMexCoverViewModel.TitleText), "SelviMexTitle"),
                Text(nameof(SelviMexCoverViewModel.AbstractText), "SelviMexAbstract"),
                new HorizontalStackLayout
                {
                    Spacing = 4,
                    Children = { Picture(nameof(SelviMexCoverViewModel.UserTImage), 20), Text(nameof(SelviMexCoverViewModel.User), "SelviMexAuthor"), Text(nameof(SelviMexCoverViewModel.TimeStamp), "SelviMexDate") }
                },
                new HorizontalStackLayout
                {
                    Spacing = 4,
                    Children =
                    {
                        Picture(nameof(SelviMexCoverViewModel.FlagIcon), 16), Text(nameof(SelviMexCoverViewModel.StoryKindText), "SelviMexDate"), Text(nameof(SelviMexCoverViewModel.BookMode), "SelviMexDate"),
                        Picture("show_90.png", 16, false), Text(nameof(SelviMexCoverViewModel.ViewCount), "SelviMexDate"),
                        Picture("love_r_50.png", 16, false), Text(nameof(SelviMexCoverViewModel.LikeCount), "SelviMexDate")
                    }
                }
            }
        };

        // The overlay takes its colour and opacity from the view model. InputTransparent lets taps
        // pass through it to the card's gesture recognizers.
        var selection = new BoxView { InputTransparent = true };
        selection.SetBinding(BoxView.ColorProperty, nameof(SelviMexCoverViewModel.SelectedColor));
        selection.SetBinding(VisualElement.OpacityProperty, nameof(SelviMexCoverViewModel.SelectionOpacity));

        var card = new Grid { Padding = new Thickness(4), BackgroundColor = Color.FromArgb("#212121") };
        // Vertical places the cover over the text in two auto-height rows. Horizontal puts the
        // cover in a fixed 120-wide column and gives the text the remaining width.
        if (orientation == StackOrientation.Vertical)
        {
            card.RowDefinitions = new RowDefinitionCollection(new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto));
            card.Add(cover, 0, 0);
            card.Add(text, 0, 1);
        }
        else
        {
            card.ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(new GridLength(120)), new ColumnDefinition(GridLength.Star));
            card.Add(cover, 0, 0);
            card.Add(text, 1, 0);
        }
        // Added last so it draws over both the cover and the text.
        card.Add(selection);
        // Spans the defined rows and columns plus one to cover the whole card. Vertical has two
        // rows and no column definitions, giving a row span of 3 and a column span of 1.
        // Horizontal gives a row span of 1 and a column span of 3.
        Grid.SetRowSpan(selection, card.RowDefinitions.Count + 1);
        Grid.SetColumnSpan(selection, card.ColumnDefinitions.Count + 1);

        var tap = new TapGestureRecognizer();
        tap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(SelviMexCoverViewModel.Command));
        tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, nameof(SelviMexCoverViewModel.CommandParam));
        // This recognizer reacts only to the secondary button, so primary and secondary taps reach
        // different commands.
        var menuTap = new TapGestureRecognizer { Buttons = ButtonsMask.Secondary };
        menuTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(SelviMexCoverViewModel.MenuCommand));
        menuTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, nameof(SelviMexCoverViewModel.MoreMenuCommandParam));
        card.GestureRecognizers.Add(tap);
        card.GestureRecognizers.Add(menuTap);

        // Runs LoadedCommand each time the card raises Loaded. If the binding context is not a
        // SelviMexCoverViewModel, nothing runs.
        card.Loaded += (sender, e) => ((sender as BindableObject)?.BindingContext as SelviMexCoverViewModel)?.LoadedCommand.Execute(null);
        return card;
    }

    /// <summary>
    /// Each call builds a new Label style with four setters.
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
