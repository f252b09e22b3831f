// Stand-in for MaterialDesignThemes.Wpf's Chip, Badged and Snackbar (with SnackbarMessageQueue); their looks are in Themes/Generic.xaml.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace MaterialDesignThemes.Wpf;

/// <summary>
/// The library's ColorZoneMode has more members than these two, so PrimaryMid's numeric value need
/// not match the library's.
/// </summary>
public enum ColorZoneMode
{
    Standard,
    PrimaryMid
}

/// <summary>Rounded label whose delete button raises DeleteClick when IsDeletable is set.</summary>
[TemplatePart(Name = "PART_DeleteButton", Type = typeof(ButtonBase))]
public class Chip : ContentControl
{
    public static readonly DependencyProperty IsDeletableProperty =
        DependencyProperty.Register(nameof(IsDeletable), typeof(bool), typeof(Chip));

    public static readonly RoutedEvent DeleteClickEvent =
        EventManager.RegisterRoutedEvent(nameof(DeleteClick), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Chip));

    static Chip()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(Chip), new FrameworkPropertyMetadata(typeof(Chip)));
    }

    public bool IsDeletable
    {
        get => (bool)GetValue(IsDeletableProperty);
        set => SetValue(IsDeletableProperty, value);
    }

    public event RoutedEventHandler DeleteClick
    {
        add => AddHandler(DeleteClickEvent, value);
        remove => RemoveHandler(DeleteClickEvent, value);
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        if (GetTemplateChild("PART_DeleteButton") is ButtonBase button)
            button.Click += (_, e) =>
            {
                e.Handled = true;
                RaiseEvent(new RoutedEventArgs(DeleteClickEvent, this));
            };
    }
}

/// <summary>Shows Badge in the top right corner of its content; an empty or null badge is hidden.</summary>
public class Badged : ContentControl
{
    public static readonly DependencyProperty BadgeProperty =
        DependencyProperty.Register(nameof(Badge), typeof(object), typeof(Badged));

    public static readonly DependencyProperty BadgeColorZoneModeProperty =
        DependencyProperty.Register(nameof(BadgeColorZoneMode), typeof(ColorZoneMode), typeof(Badged));

    static Badged()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(Badged), new FrameworkPropertyMetadata(typeof(Badged)));
    }

    public object? Badge
    {
        get => GetValue(BadgeProperty);
        set => SetValue(BadgeProperty, value);
    }

    public ColorZoneMode BadgeColorZoneMode
    {
        get => (ColorZoneMode)GetValue(BadgeColorZoneModeProperty);
        set => SetValue(BadgeColorZoneModeProperty, value);
    }
}

public class SnackbarMessageQueue(TimeSpan messageDuration)
{
    private readonly Queue<(object Content, object? ActionContent, Action? ActionHandler)> _messages = new();

    internal TimeSpan MessageDuration { get; } = messageDuration;
    internal event Action? MessageEnqueued;

    public void Enqueue(object content, object? actionContent, Action? actionHandler)
    {
        lock (_messages)
            _messages.Enqueue((content, actionContent, actionHandler));
        MessageEnqueued?.Invoke();
    }

    internal bool TryDequeue(out (object Content, object? ActionContent, Action? ActionHandler) message)
    {
        lock (_messages)
            return _messages.TryDequeue(out message);
    }
}

/// <summary>Shows the queue's messages one after another, each for the queue's duration or until its action is clicked.</summary>
public class Snackbar : ContentControl
{
    public static readonly DependencyProperty MessageQueueProperty =
        DependencyProperty.Register(nameof(MessageQueue), typeof(SnackbarMessageQueue), typeof(Snackbar),
            new PropertyMetadata(null, (d, e) => ((Snackbar)d).OnMessageQueueChanged((SnackbarMessageQueue?)e.OldValue, (SnackbarMessageQueue?)e.NewValue)));

    /// <summary>
    /// The stub shows and hides the bar by switching Visibility and times each message with this
    /// DispatcherTimer, without the library's slide animation. Its message is a plain DockPanel of
    /// a Button and a TextBlock rather than the library's SnackbarMessage.
    /// </summary>
    private readonly DispatcherTimer _timer = new();

    static Snackbar()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(Snackbar), new FrameworkPropertyMetadata(typeof(Snackbar)));
    }

    public Snackbar()
    {
        Visibility = Visibility.Collapsed;
        _timer.Tick += (_, _) => ShowNext();
    }

    public SnackbarMessageQueue? MessageQueue
    {
        get => (SnackbarMessageQueue?)GetValue(MessageQueueProperty);
        set => SetValue(MessageQueueProperty, value);
    }

    private void OnMessageQueueChanged(SnackbarMessageQueue? oldQueue, SnackbarMessageQueue? newQueue)
    {
        if (oldQueue != null) oldQueue.MessageEnqueued -= OnMessageEnqueued;
        if (newQueue != null) newQueue.MessageEnqueued += OnMessageEnqueued;
    }

    private void OnMessageEnqueued() => Dispatcher.InvokeAsync(() =>
    {
        if (!_timer.IsEnabled) ShowNext();
    });

    private void ShowNext()
    {
        _timer.Stop();
        var queue = MessageQueue;
        if (queue == null || !queue.TryDequeue(out var message))
        {
            Visibility = Visibility.Collapsed;
            return;
        }

        var panel = new DockPanel();
        if (message.ActionContent != null)
        {
            var action = new Button { Content = message.ActionContent, Margin = new Thickness(16, 0, 0, 0) };
            action.Click += (_, _) =>
            {
                message.ActionHandler?.Invoke();
                ShowNext();
            };
            DockPanel.SetDock(action, Dock.Right);
            panel.Children.Add(action);
        }

        panel.Children.Add(new TextBlock { Text = message.Content?.ToString(), TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center });
        Content = panel;
        Visibility = Visibility.Visible;
        _timer.Interval = queue.MessageDuration;
        _timer.Start();
    }
}
