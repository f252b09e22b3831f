// Stand-in for MaterialDesignThemes.Wpf's HintAssist (Hint, HelperText) and ButtonProgressAssist attached properties.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf;

/// <summary>
/// Hint is drawn inside an empty text box, password box or combo box; HelperText is drawn in small print below
/// the element. Both are drawn by an adorner, so any element may carry them.
/// </summary>
public static class HintAssist
{
    /// <summary>
    /// The stub draws any hint as its ToString text in gray, while the library presents the hint
    /// content itself, so a hint that is not text shows here only as its string form.
    /// </summary>
    public static readonly DependencyProperty HintProperty =
        DependencyProperty.RegisterAttached("Hint", typeof(object), typeof(HintAssist), new PropertyMetadata(null, OnChanged));

    public static readonly DependencyProperty HelperTextProperty =
        DependencyProperty.RegisterAttached("HelperText", typeof(string), typeof(HintAssist), new PropertyMetadata(null, OnChanged));

    public static object? GetHint(DependencyObject element) => element.GetValue(HintProperty);
    public static void SetHint(DependencyObject element, object? value) => element.SetValue(HintProperty, value);
    public static string? GetHelperText(DependencyObject element) => (string?)element.GetValue(HelperTextProperty);
    public static void SetHelperText(DependencyObject element, string? value) => element.SetValue(HelperTextProperty, value);

    private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not FrameworkElement element)
            return;

        element.Loaded -= OnLoaded;
        element.Loaded += OnLoaded;
        if (element.IsLoaded)
            HintAdorner.For(element)?.InvalidateVisual();
    }

    private static void OnLoaded(object sender, RoutedEventArgs e) => HintAdorner.For((FrameworkElement)sender)?.InvalidateVisual();

    /// <summary>
    /// The library draws hints and helper text inside the templates of its own styles. This adorner
    /// draws them over any element, but it decides emptiness only for TextBox, PasswordBox and
    /// ComboBox, so on other elements only the helper text appears.
    /// </summary>
    private sealed class HintAdorner : Adorner
    {
        private HintAdorner(FrameworkElement element) : base(element)
        {
            IsHitTestVisible = false;
            RoutedEventHandler redraw = (_, _) => InvalidateVisual();
            element.AddHandler(TextBoxBase.TextChangedEvent, redraw, true);
            element.AddHandler(PasswordBox.PasswordChangedEvent, redraw, true);
            element.AddHandler(Selector.SelectionChangedEvent, redraw, true);
            element.IsVisibleChanged += (_, _) => InvalidateVisual();
        }

        public static HintAdorner? For(FrameworkElement element)
        {
            var layer = AdornerLayer.GetAdornerLayer(element);
            if (layer == null)
                return null;

            var adorner = layer.GetAdorners(element)?.OfType<HintAdorner>().FirstOrDefault();
            if (adorner == null)
                layer.Add(adorner = new HintAdorner(element));
            return adorner;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var element = (FrameworkElement)AdornedElement;
            if (!element.IsVisible)
                return;

            var isEmpty = element switch
            {
                TextBox textBox => textBox.Text.Length == 0,
                PasswordBox passwordBox => passwordBox.Password.Length == 0,
                ComboBox comboBox => comboBox.SelectedItem == null && string.IsNullOrEmpty(comboBox.Text),
                _ => false
            };

            if (isEmpty && GetHint(element)?.ToString() is { Length: > 0 } hint)
            {
                var text = Format(hint, element, Brushes.Gray, 1);
                drawingContext.DrawText(text, new Point(6, Math.Max(0, (Math.Min(element.ActualHeight, 26) - text.Height) / 2)));
            }

            if (GetHelperText(element) is { Length: > 0 } helperText)
                drawingContext.DrawText(Format(helperText, element, Brushes.DimGray, 0.8), new Point(2, element.ActualHeight + 1));
        }

        private FormattedText Format(string text, FrameworkElement element, Brush brush, double scale) =>
            new(text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                new Typeface(TextElement.GetFontFamily(element), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                TextElement.GetFontSize(element) * scale, brush, VisualTreeHelper.GetDpi(this).PixelsPerDip);
    }
}

/// <summary>Marks a button as busy; the stand-in only keeps the values.</summary>
public static class ButtonProgressAssist
{
    public static readonly DependencyProperty IsIndeterminateProperty =
        DependencyProperty.RegisterAttached("IsIndeterminate", typeof(bool), typeof(ButtonProgressAssist));

    public static readonly DependencyProperty IsIndicatorVisibleProperty =
        DependencyProperty.RegisterAttached("IsIndicatorVisible", typeof(bool), typeof(ButtonProgressAssist));

    public static bool GetIsIndeterminate(DependencyObject element) => (bool)element.GetValue(IsIndeterminateProperty);
    public static void SetIsIndeterminate(DependencyObject element, bool value) => element.SetValue(IsIndeterminateProperty, value);
    public static bool GetIsIndicatorVisible(DependencyObject element) => (bool)element.GetValue(IsIndicatorVisibleProperty);
    public static void SetIsIndicatorVisible(DependencyObject element, bool value) => element.SetValue(IsIndicatorVisibleProperty, value);
}
