namespace RensaTix.Controls
{
    /// <summary>
    /// Keeps a Grid's height at its width divided by Ratio (width : height), so Ratio 1 keeps it
    /// square as its width changes.
    /// </summary>
    public class AspectRatioBehavior : Behavior<Grid>
    {
        public static readonly BindableProperty RatioProperty =
            BindableProperty.Create(nameof(Ratio), typeof(double), typeof(AspectRatioBehavior), 1d);

        public double Ratio
        {
            get => (double)GetValue(RatioProperty);
            set => SetValue(RatioProperty, value);
        }

        protected override void OnAttachedTo(Grid bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.SizeChanged += OnSizeChanged;
        }

        protected override void OnDetachingFrom(Grid bindable)
        {
            bindable.SizeChanged -= OnSizeChanged;
            base.OnDetachingFrom(bindable);
        }

        void OnSizeChanged(object sender, EventArgs e)
        {
            var grid = (Grid)sender;
            if (grid.Width > 0 && Ratio > 0)
                grid.HeightRequest = grid.Width / Ratio;
        }
    }
}
