// Stand-in for Notifications.Wpf.Core in the customised form SelreTia uses (call types, ShowLink, PersonLinkClicked): toast cards in a NotificationArea.
using System.Windows;
using Notifications.Wpf.Core.Controls;

namespace Notifications.Wpf.Core;

public enum NotificationPosition
{
    TopRight,
    BottomRight
}

public enum NotificationType
{
    None = 0,
    Information = 1,
    Success = 2,
    Warning = 3,
    Answer = 4,
    Notification = 5,
    IncomingCall = 6,
    Cancel = 7,
    Error = 8
}

public class NotificationContent
{
    public string? Title { get; set; }
    public string? Message { get; set; }
    public NotificationType Type { get; set; }

    /// <summary>Shows a link on the card that raises PersonLinkClicked.</summary>
    public bool ShowLink { get; set; }

    public event EventHandler? PersonLinkClicked;

    internal void OnPersonLinkClicked() => PersonLinkClicked?.Invoke(this, EventArgs.Empty);
}

/// <summary>
/// Shows content as a card in the loaded NotificationArea named areaName, or else in a small top-most window in
/// the manager's corner of the screen. A card closes when clicked, when its time runs out (TimeSpan.MaxValue:
/// never) or through CloseAsync.
/// </summary>
public class NotificationManager(NotificationPosition position = NotificationPosition.TopRight)
{
    private static readonly TimeSpan DefaultExpirationTime = TimeSpan.FromSeconds(5);
    private readonly Dictionary<Guid, Action> _closers = [];
    private Window? _window;

    public Task ShowAsync(object content, string areaName = "", TimeSpan? expirationTime = null, Action? onClick = null,
        Action? onClose = null) =>
        ShowAsync(Guid.NewGuid(), content, areaName, expirationTime,
            onClick == null ? null : _ => onClick(), onClose == null ? null : _ => onClose());

    public Task ShowAsync(Guid identifier, object content, string areaName = "", TimeSpan? expirationTime = null,
        Action<Guid>? onClick = null, Action<Guid>? onClose = null) =>
        Application.Current.Dispatcher.InvokeAsync(() =>
        {
            var area = NotificationArea.Find(areaName) ?? GetWindowArea();
            _closers[identifier] = area.Show(content, expirationTime ?? DefaultExpirationTime,
                () => onClick?.Invoke(identifier),
                () =>
                {
                    _closers.Remove(identifier);
                    onClose?.Invoke(identifier);
                });
        }).Task;

    public Task CloseAsync(Guid identifier) =>
        Application.Current.Dispatcher.InvokeAsync(() =>
        {
            if (_closers.TryGetValue(identifier, out var close))
                close();
        }).Task;

    private NotificationArea GetWindowArea()
    {
        if (_window == null)
        {
            var area = new NotificationArea { Margin = new Thickness(8) };
            _window = new Window
            {
                Content = area, WindowStyle = WindowStyle.None, AllowsTransparency = true, Background = null,
                Topmost = true, ShowInTaskbar = false, ShowActivated = false, SizeToContent = SizeToContent.WidthAndHeight
            };
            _window.SizeChanged += (_, _) =>
            {
                var workArea = SystemParameters.WorkArea;
                _window.Left = workArea.Right - _window.ActualWidth;
                _window.Top = position == NotificationPosition.TopRight ? workArea.Top : workArea.Bottom - _window.ActualHeight;
            };
            area.Emptied += () => _window.Hide();
        }

        _window.Show();
        return (NotificationArea)_window.Content;
    }
}
