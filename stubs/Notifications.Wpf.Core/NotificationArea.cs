// Stand-in for Notifications.Wpf.Core.Controls.NotificationArea: a stack of notification cards, found by its name.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;

namespace Notifications.Wpf.Core.Controls;

public class NotificationArea : StackPanel
{
    private static readonly List<NotificationArea> LoadedAreas = [];

    internal event Action? Emptied;

    public NotificationArea()
    {
        Loaded += (_, _) => LoadedAreas.Add(this);
        Unloaded += (_, _) => LoadedAreas.Remove(this);
    }

    internal static NotificationArea? Find(string areaName) =>
        string.IsNullOrEmpty(areaName) ? null : LoadedAreas.FirstOrDefault(a => a.Name == areaName);

    /// <summary>Adds a card for content and returns the action that closes it.</summary>
    internal Action Show(object content, TimeSpan expirationTime, Action onClick, Action onClose)
    {
        var body = new StackPanel();
        var card = new Border
        {
            Width = 320, Margin = new Thickness(4), Padding = new Thickness(12), CornerRadius = new CornerRadius(4),
            Background = Brushes.DimGray, Cursor = System.Windows.Input.Cursors.Hand, Child = body
        };
        var timer = new DispatcherTimer();
        var closed = false;
        void Close()
        {
            if (closed) return;
            closed = true;
            timer.Stop();
            Children.Remove(card);
            onClose();
            if (Children.Count == 0) Emptied?.Invoke();
        }

        var closeButton = new Button { Content = "✕", Padding = new Thickness(4, 0, 4, 0), Background = Brushes.Transparent, BorderThickness = new Thickness(0) };
        closeButton.Click += (_, _) => Close();
        var header = new DockPanel();
        DockPanel.SetDock(closeButton, Dock.Right);
        header.Children.Add(closeButton);
        body.Children.Add(header);

        if (content is NotificationContent notification)
        {
            card.Background = new SolidColorBrush(notification.Type switch
            {
                NotificationType.Success or NotificationType.IncomingCall => Color.FromRgb(0x2E, 0x7D, 0x32),
                NotificationType.Warning => Color.FromRgb(0xEF, 0x6C, 0x00),
                NotificationType.Error => Color.FromRgb(0xC6, 0x28, 0x28),
                NotificationType.Information or NotificationType.Answer => Color.FromRgb(0x15, 0x65, 0xC0),
                NotificationType.Notification => Color.FromRgb(0x45, 0x5A, 0x64),
                _ => Color.FromRgb(0x61, 0x61, 0x61)
            });
            TextElement.SetForeground(card, Brushes.White);
            header.Children.Add(new TextBlock { Text = notification.Title, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap });
            body.Children.Add(new TextBlock { Text = notification.Message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 0) });
            if (notification.ShowLink)
            {
                var link = new Button { Content = "Kunde öffnen", HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 8, 0, 0) };
                link.Click += (_, _) => notification.OnPersonLinkClicked();
                body.Children.Add(link);
            }
        }
        else
        {
            body.Children.Add(new ContentPresenter { Content = content });
        }

        card.MouseLeftButtonUp += (_, _) =>
        {
            onClick();
            Close();
        };

        Children.Add(card);
        if (expirationTime < TimeSpan.FromDays(1))
        {
            timer.Interval = expirationTime;
            timer.Tick += (_, _) => Close();
            timer.Start();
        }

        return Close;
    }
}
