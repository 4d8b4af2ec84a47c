namespace Syncfusion.Maui.TreeView
{
    /// <summary>
    /// Represents a label that can be used to display the empty view of the <see cref="SfTreeView"/> control.
    /// </summary>
    internal class EmptyViewLabel : Label
    {
        #region Bindable Properties

        /// <summary>
        /// Identifies the <see cref="EmptyViewTextColor"/> bindable property.
        /// </summary>
        internal static readonly BindableProperty EmptyViewTextColorProperty =
            BindableProperty.Create(
                nameof(EmptyViewTextColor),
                typeof(Color),
                typeof(EmptyViewLabel),
                defaultValue: Color.FromArgb("#49454F"),
                propertyChanged: OnEmptyViewTextColorChanged);

        /// <summary>
        /// Identifies the <see cref="EmptyViewFontSize"/> bindable property.
        /// </summary>
        internal static readonly BindableProperty EmptyViewFontSizeProperty =
            BindableProperty.Create(
                nameof(EmptyViewFontSize),
                typeof(double),
                typeof(EmptyViewLabel),
                defaultValue: 16d,
                propertyChanged: OnEmptyViewFontSizeChanged);

        /// <summary>
        /// Identifies the <see cref="EmptyViewFontAttributes"/> bindable property.
        /// </summary>
        internal static readonly BindableProperty EmptyViewFontAttributesProperty =
            BindableProperty.Create(
                nameof(EmptyViewFontAttributes),
                typeof(FontAttributes),
                typeof(EmptyViewLabel),
                defaultValue: FontAttributes.None,
                propertyChanged: OnEmptyViewFontAttributesChanged);

        /// <summary>
        /// Identifies the <see cref="EmptyViewBackground"/> bindable property.
        /// </summary>
        internal static readonly BindableProperty EmptyViewBackgroundProperty =
            BindableProperty.Create(
                nameof(EmptyViewBackground),
                typeof(Brush),
                typeof(EmptyViewLabel),
                defaultValue: new SolidColorBrush(Colors.Transparent),
                propertyChanged: OnEmptyViewBackgroundChanged);
        #endregion

        #region Constructor        
        /// <summary>
        /// Initializes a new instance of the <see cref="EmptyViewLabel"/> class.
        /// </summary>
        /// <param name="emptyViewItem">The TreeViewItem used to display the empty view.</param>
        public EmptyViewLabel(TreeViewItem emptyViewItem)
        {
            this.HorizontalOptions = LayoutOptions.Center;
            this.VerticalOptions = LayoutOptions.Center;
            this.TextColor = EmptyViewTextColor;
            this.FontSize = EmptyViewFontSize;
            this.FontAttributes = EmptyViewFontAttributes;
            this.SetDynamicResource(EmptyViewTextColorProperty, "SfTreeViewNormalEmptyViewItemTextColor");
            this.SetDynamicResource(EmptyViewFontSizeProperty, "SfTreeViewNormalEmptyViewItemFontSize");
            this.SetDynamicResource(EmptyViewBackgroundProperty, "SfTreeViewNormalEmptyViewItemBackground");
            this.SetDynamicResource(EmptyViewFontAttributesProperty, "SfTreeViewNormalEmptyViewFontAttributes");
            emptyViewItem.Background = this.EmptyViewBackground;
        }
        #endregion      

        #region Properties

        /// <summary>
        /// Gets or sets the value that indicates the text color of the empty view.
        /// </summary>
#if !TIZEN && !MACCATALYST
        internal Color EmptyViewTextColor
        {
            get { return (Color)GetValue(EmptyViewTextColorProperty); }
            set { SetValue(EmptyViewTextColorProperty, value); }
        }
#else
        internal Color EmptyViewTextColor { get; set; }
#endif

        /// <summary>
        /// Gets or sets the value that indicates the text size of the empty view.
        /// </summary>
#if !TIZEN && !MACCATALYST
        internal double EmptyViewFontSize
        {
            get { return (double)GetValue(EmptyViewFontSizeProperty); }
            set { SetValue(EmptyViewFontSizeProperty, value); }
        }
#else
        internal double EmptyViewFontSize { get; set; }
#endif

        /// <summary>
        /// Gets or sets the value that indicates the font attributes of the empty view.
        /// </summary>
#if !TIZEN && !MACCATALYST
        internal FontAttributes EmptyViewFontAttributes
        {
            get { return (FontAttributes)GetValue(EmptyViewFontAttributesProperty); }
            set { SetValue(EmptyViewFontAttributesProperty, value); }
        }
#else
        internal FontAttributes EmptyViewFontAttributes { get; set; }
#endif

        /// <summary>
        /// Gets or sets the value that indicates the background color of the empty view.
        /// </summary>
#if !TIZEN && !MACCATALYST
        internal Brush EmptyViewBackground
        {
            get { return (Brush)GetValue(EmptyViewBackgroundProperty); }
            set { SetValue(EmptyViewBackgroundProperty, value); }
        }
#else
        internal Brush EmptyViewBackground { get; set; }
#endif

        #endregion      

        #region Methods
        private static void OnEmptyViewTextColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is EmptyViewLabel emptyViewLabel)
            {
                emptyViewLabel.TextColor = emptyViewLabel.EmptyViewTextColor;
            }
        }

        private static void OnEmptyViewFontSizeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is EmptyViewLabel emptyViewLabel)
            {
                emptyViewLabel.FontSize = emptyViewLabel.EmptyViewFontSize;
            }
        }

        private static void OnEmptyViewBackgroundChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is EmptyViewLabel emptyViewLabel && emptyViewLabel.Parent is TreeViewItem treeViewItem)
            {
                treeViewItem.Background = emptyViewLabel.EmptyViewBackground;
            }
        }

        private static void OnEmptyViewFontAttributesChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is EmptyViewLabel emptyViewLabel)
            {
                emptyViewLabel.FontAttributes = emptyViewLabel.EmptyViewFontAttributes;
            }
        }
        #endregion
    }
}
