// Stand-in for MaterialDesignThemes.Wpf's Clock, NumericUpDown and AutoSuggestBox, built on TextBox.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf;

public enum ClockDisplayAutomation
{
    None,
    CycleWithSeconds
}

public class TimeChangedEventArgs(DateTime oldTime, DateTime newTime) : EventArgs
{
    public DateTime OldTime { get; } = oldTime;
    public DateTime NewTime { get; } = newTime;
}

/// <summary>Time of day typed as text ("HH:mm:ss"); Time keeps its date part.</summary>
public class Clock : TextBox
{
    public static readonly DependencyProperty TimeProperty =
        DependencyProperty.Register(nameof(Time), typeof(DateTime), typeof(Clock),
            new FrameworkPropertyMetadata(DateTime.MinValue, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((Clock)d).OnTimeChanged((DateTime)e.OldValue, (DateTime)e.NewValue)));

    public bool Is24Hours { get; set; } = true;
    /// <summary>
    /// Only stored, and nothing here reads it; the library's Clock uses it to move its face on from
    /// hours to minutes after a pick, and with CycleWithSeconds on to seconds.
    /// </summary>
    public ClockDisplayAutomation DisplayAutomation { get; set; }

    public event EventHandler<TimeChangedEventArgs>? TimeChanged;

    public Clock()
    {
        VerticalAlignment = VerticalAlignment.Top;
    }

    public DateTime Time
    {
        get => (DateTime)GetValue(TimeProperty);
        set => SetValue(TimeProperty, value);
    }

    private void OnTimeChanged(DateTime oldTime, DateTime newTime)
    {
        if (!TimeOnly.TryParse(Text, out var typed) || typed.ToTimeSpan() != newTime.TimeOfDay)
            Text = newTime.ToString(Is24Hours ? "HH:mm:ss" : "hh:mm:ss tt");
        TimeChanged?.Invoke(this, new TimeChangedEventArgs(oldTime, newTime));
    }

    protected override void OnTextChanged(TextChangedEventArgs e)
    {
        base.OnTextChanged(e);
        if (TimeOnly.TryParse(Text, out var typed))
            Time = Time.Date + typed.ToTimeSpan();
    }
}

/// <summary>Whole number typed as text; the arrow keys and the mouse wheel step it by one.</summary>
public class NumericUpDown : TextBox
{
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register(nameof(Value), typeof(int), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((NumericUpDown)d).OnValueChanged((int)e.OldValue, (int)e.NewValue)));

    /// <summary>
    /// A plain CLR event, so it does not bubble and its args carry no routed source, unlike the
    /// library's NumericUpDown, which raises ValueChanged as a routed event.
    /// </summary>
    public event RoutedPropertyChangedEventHandler<int>? ValueChanged;

    public NumericUpDown()
    {
        Text = "0";
    }

    public int Value
    {
        get => (int)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    private void OnValueChanged(int oldValue, int newValue)
    {
        if (!int.TryParse(Text, out var typed) || typed != newValue)
            Text = newValue.ToString();
        ValueChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<int>(oldValue, newValue));
    }

    protected override void OnTextChanged(TextChangedEventArgs e)
    {
        base.OnTextChanged(e);
        if (int.TryParse(Text, out var typed))
            Value = typed;
    }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        base.OnPreviewKeyDown(e);
        if (e.Key is Key.Up or Key.Down)
        {
            // No Minimum or Maximum is kept here, as the library's NumericUpDown keeps, so
            // stepping is unbounded and at int.MaxValue the unchecked addition wraps to
            // int.MinValue.
            Value += e.Key == Key.Up ? 1 : -1;
            e.Handled = true;
        }
    }

    protected override void OnMouseWheel(MouseWheelEventArgs e)
    {
        base.OnMouseWheel(e);
        Value += Math.Sign(e.Delta);
        e.Handled = true;
    }
}

/// <summary>
/// Text box with a drop-down of Suggestions (shown by ItemTemplate or DisplayMember). Choosing one with Enter or a click sets
/// SelectedItem, writes its display text into Text and raises SuggestionChosen with the chosen item as NewValue.
/// </summary>
public class AutoSuggestBox : TextBox
{
    public static readonly DependencyProperty SuggestionsProperty =
        DependencyProperty.Register(nameof(Suggestions), typeof(IEnumerable), typeof(AutoSuggestBox),
            new PropertyMetadata(null, (d, e) => ((AutoSuggestBox)d)._list.ItemsSource = (IEnumerable?)e.NewValue));

    public static readonly DependencyProperty DisplayMemberProperty =
        DependencyProperty.Register(nameof(DisplayMember), typeof(string), typeof(AutoSuggestBox),
            new PropertyMetadata(null, (d, _) => ((AutoSuggestBox)d).UpdateListDisplay()));

    public static readonly DependencyProperty ItemTemplateProperty =
        DependencyProperty.Register(nameof(ItemTemplate), typeof(DataTemplate), typeof(AutoSuggestBox),
            new PropertyMetadata(null, (d, _) => ((AutoSuggestBox)d).UpdateListDisplay()));

    public static readonly DependencyProperty SelectedItemProperty =
        DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(AutoSuggestBox));

    public static readonly RoutedEvent SuggestionChosenEvent =
        EventManager.RegisterRoutedEvent(nameof(SuggestionChosen), RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<object>), typeof(AutoSuggestBox));

    private readonly ListBox _list = new() { MaxHeight = 240 };
    private readonly Popup _popup;
    private bool _choosing;

    public AutoSuggestBox()
    {
        _popup = new Popup { Child = _list, PlacementTarget = this, Placement = PlacementMode.Bottom, StaysOpen = false };
        _list.PreviewMouseLeftButtonUp += (_, e) =>
        {
            if (ItemsControl.ContainerFromElement(_list, (DependencyObject)e.OriginalSource) is ListBoxItem item)
                Choose(item.Content);
        };
    }

    public IEnumerable? Suggestions
    {
        get => (IEnumerable?)GetValue(SuggestionsProperty);
        set => SetValue(SuggestionsProperty, value);
    }

    public string? DisplayMember
    {
        get => (string?)GetValue(DisplayMemberProperty);
        set => SetValue(DisplayMemberProperty, value);
    }

    /// <summary>How the drop-down shows a suggestion; without it the list shows DisplayMember.</summary>
    public DataTemplate? ItemTemplate
    {
        get => (DataTemplate?)GetValue(ItemTemplateProperty);
        set => SetValue(ItemTemplateProperty, value);
    }

    public object? SelectedItem
    {
        get => GetValue(SelectedItemProperty);
        set => SetValue(SelectedItemProperty, value);
    }

    public event RoutedPropertyChangedEventHandler<object> SuggestionChosen
    {
        add => AddHandler(SuggestionChosenEvent, value);
        remove => RemoveHandler(SuggestionChosenEvent, value);
    }

    private void UpdateListDisplay()
    {
        _list.ItemTemplate = null;
        _list.DisplayMemberPath = ItemTemplate == null ? DisplayMember : null;
        _list.ItemTemplate = ItemTemplate;
    }

    protected override void OnTextChanged(TextChangedEventArgs e)
    {
        base.OnTextChanged(e);
        _popup.MinWidth = ActualWidth;
        _popup.IsOpen = !_choosing && IsKeyboardFocusWithin && _list.HasItems;
    }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        base.OnPreviewKeyDown(e);
        if (!_popup.IsOpen)
            return;

        switch (e.Key)
        {
            case Key.Down or Key.Up:
                _list.SelectedIndex = Math.Clamp(_list.SelectedIndex + (e.Key == Key.Down ? 1 : -1), 0, _list.Items.Count - 1);
                _list.ScrollIntoView(_list.SelectedItem);
                e.Handled = true;
                break;
            case Key.Enter when _list.SelectedItem != null:
                Choose(_list.SelectedItem);
                e.Handled = true;
                break;
            case Key.Escape:
                _popup.IsOpen = false;
                e.Handled = true;
                break;
        }
    }

    protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
        base.OnLostKeyboardFocus(e);
        if (e.NewFocus is not Visual focused || !_list.IsAncestorOf(focused))
            _popup.IsOpen = false;
    }

    private void Choose(object? item)
    {
        if (item == null)
            return;

        _popup.IsOpen = false;
        var oldText = Text;
        _choosing = true;
        SelectedItem = item;
        Text = (string.IsNullOrEmpty(DisplayMember) ? item : item.GetType().GetProperty(DisplayMember)?.GetValue(item))?.ToString() ?? "";
        _choosing = false;
        CaretIndex = Text.Length;
        Focus();
        RaiseEvent(new RoutedPropertyChangedEventArgs<object>(oldText, item, SuggestionChosenEvent));
    }
}
