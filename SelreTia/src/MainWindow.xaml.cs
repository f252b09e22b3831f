/*
 * Runs the main window. It sets the PDF font resolver and runs an inactivity countdown whose ticks
 * update TimerClock and whose expiry returns to the start tab and minimizes the window. It also
 * sends toolbar clicks to the customer list, the QR-scan window and the contract-termination
 * dialog. Countdown handlers are attached only while the countdown is active, so
 * StartInactivityTimer and StopInactivityTimer work as a pair. On load, services from a new DI
 * scope are given to the call monitor control, and a number clicked there opens the matching
 * customer.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using MaterialDesignThemes.Wpf;
using Microsoft.Extensions.DependencyInjection;
using Notifications.Wpf.Core;
using Notifications.Wpf.Core.Controls;
using PdfSharp.Fonts;
using SelreTia.Common.Helper;
using SelreTia.Common.Interfaces;
using SelreTia.Helper;
using SelreTia.Resolver;
using SelreTia.UI.UserControls;
using SelreTia.UI.UserControls.Dialogs;
using System.Windows.Input;

namespace SelreTia
{
    public partial class MainWindow : Window
    {
        private readonly NotificationManager _notificationManager = new(NotificationPosition.BottomRight);
        private InactivityTimer? inactivityTimer;

        public MainWindow()
        {
            InitializeComponent();

            GlobalFontSettings.FontResolver = new CustomFontResolver();

            // Created once and reused. The mouse and key handlers below are attached to this
            // instance whether or not the countdown is active, and StartInactivityTimer
            // dereferences it with the null-forgiving operator.
            inactivityTimer = new InactivityTimer();
            StartInactivityTimer();

            // Subscribe to user interaction events on the main window
            MouseMove += inactivityTimer.OnUserInteraction;
            KeyDown += inactivityTimer.OnUserInteraction;

            Version? version = Assembly.GetExecutingAssembly().GetName().Version;
            if (version == null) return;
            string buildVersion = $"{version.Major}.{version.Minor}.{version.Build}.{version.Revision}";

            Title = "SelreTia - " + buildVersion;
        }

        public void StartInactivityTimer()
        {
            // Stopping first removes earlier subscriptions and hides the clock. Repeated calls
            // therefore never double the handlers, and the clock stays hidden when the countdown
            // is switched off.
            StopInactivityTimer();

            if (KeyValueHelper.Instance.InactivityCounterIsActive)
            {
                inactivityTimer!.InactivityTimerElapsed += OnInactivityTimerElapsed;
                inactivityTimer.SecondsCounterTimerElapsedInt += InactivityTimer_SecondsCounterTimerElapsedInt;

                TimerClock.Visibility = Visibility.Visible;
                // Shows the configured seconds and display threshold, for example "300/60", until
                // the first tick replaces the text.
                TimerClock.Text = $"{KeyValueHelper.Instance.InactivityCountSeconds}/{KeyValueHelper.Instance.InactivityCountdownDisplayThreshold}";

                inactivityTimer.Start(KeyValueHelper.Instance.InactivityCountSeconds, KeyValueHelper.Instance.InactivityCountdownDisplayThreshold);
            }
        }

        public void StopInactivityTimer()
        {
            if (inactivityTimer == null) return;

            inactivityTimer.Stop();
            inactivityTimer.InactivityTimerElapsed -= OnInactivityTimerElapsed;
            inactivityTimer.SecondsCounterTimerElapsedInt -= InactivityTimer_SecondsCounterTimerElapsedInt;
            TimerClock.Visibility = Visibility.Hidden;
        }

        private void InactivityTimer_SecondsCounterTimerElapsedInt(object sender, int seconds)
        {
            // Invoke runs the update on the window's dispatcher thread, which WPF requires for
            // changing TimerClock, whichever thread raised the event.
            Dispatcher.Invoke(() =>
            {
                TimeSpan ts = TimeSpan.FromSeconds(seconds);
                // Negative seconds show the inactivity info text; otherwise 75 seconds is shown as
                // "01:15".
                TimerClock.Text = seconds < 0 ? KeyValueHelper.Instance.GetInactivityInfo : ts.ToString(@"mm\:ss");
            });
        }

        private void OnInactivityTimerElapsed(object? sender, EventArgs e)
        {
            // On expiry the start tab is selected, the info text replaces the countdown and the
            // window is minimized, all on the UI thread.
            Dispatcher.Invoke(() =>
            {
                StartTabItem.IsSelected = true;
                TimerClock.Text = KeyValueHelper.Instance.GetInactivityInfo;
                WindowState = WindowState.Minimized;
            });
        }

        protected override void OnClosed(EventArgs e)
        {
            // The handlers are detached and the timer is stopped before disposal, so the window no
            // longer listens for ticks.
            StopInactivityTimer();
            inactivityTimer?.Dispose();
            base.OnClosed(e);
        }

        private void NewCustomerPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the preview event as handled ends its routing, so the element under the
            // mouse does not also process this click.
            e.Handled = true;

            // The customer tab is selected first so the list is on screen when AddNewCustomer
            // runs.
            if (!CustomerTabItem.IsSelected)
            {
                CustomerTabItem.IsSelected = true;
            }

            CustomerListUserControl.AddNewCustomer();
        }

        private async void TerminateContractPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            await ShowContractTerminationAsync();
        }

        private void ScanQrPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;

            // ShowDialog blocks until the scan window closes; setting Owner first keeps the scan
            // window tied to this one.
            Window scanWindow = new ScanQrDialog();
            scanWindow.Owner = this;
            scanWindow.ShowDialog();
        }

        private async Task ShowContractTerminationAsync()
        {
            // "MainDialogHost" must match the Identifier of a DialogHost in the window's XAML, or
            // Show has no host to open in.
            // A fresh view model: the letter starts empty and can be filled in by hand.
            var viewModel = ActivatorUtilities.CreateInstance<SelreTia.Common.ViewModels.ContractTerminationViewModel>(App.ServiceProvider);
            // ActivatorUtilities fills the view model's constructor arguments from
            // App.ServiceProvider. The value the dialog closes with is discarded.
            _ = await DialogHost.Show(new ContractTerminationControl { ViewModel = viewModel }, "MainDialogHost");
        }

        private async void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Services come from a new scope, so scoped registrations get instances of that scope
            // rather than of the root provider. Both services are assigned before any Start call.
            var scope = App.ServiceProvider.CreateScope();
            var customerService = scope.ServiceProvider.GetRequiredService<ICustomerService>();
            var conversationHistoryService = scope.ServiceProvider.GetRequiredService<IConversationHistoryService>();

            FritzBoxCallMonitorControl.CustomerService = customerService;
            FritzBoxCallMonitorControl.ConversationHistoryService = conversationHistoryService;
            FritzBoxCallMonitorControl.PhoneNumberClicked += FritzBoxCallMonitorControl_PhoneNumberClicked;

            // Monitoring starts automatically only when the setting is on;
            // StartStopFritzBoxMonitoring switches it later.
            if (KeyValueHelper.Instance.FritzBoxMonitoringIsActive)
            {
                await FritzBoxCallMonitorControl.Start();
            }
        }

        public async Task StartStopFritzBoxMonitoring(bool start)
        {
            if (start)
            {
                await FritzBoxCallMonitorControl.Start();
            }
            else
            {
                FritzBoxCallMonitorControl.Stop();
            }
        }

        private void FritzBoxCallMonitorControl_PhoneNumberClicked(object? sender, string phoneNumber)
        {
            if (!CustomerTabItem.IsSelected)
            {
                CustomerTabItem.IsSelected = true;
            }

            // Same tab switch as for a new customer, so the list is showing when it opens the
            // clicked number.
            CustomerListUserControl.OpenCustomer(phoneNumber);
        }

        public async Task Notific(string phoneNumber)
        {
            var content = new NotificationContent
            {
                Title = "Notification in window",
                Message = phoneNumber,
                Type = NotificationType.IncomingCall
            };

            Guid identifier = Guid.NewGuid();

            var clickContent = new NotificationContent
            {
                Title = "Clicked!",
                Message = "Window notification with identifier\n" + phoneNumber + "\nwas clicked!",
                Type = NotificationType.Answer
            };

            // The notification goes to the area named "WindowArea" with TimeSpan.MaxValue as its
            // expiry, so it does not time out. A click shows clickContent without an area name,
            // and no close callback is given.
            await _notificationManager.ShowAsync(identifier, content, "WindowArea", TimeSpan.MaxValue,
                async _ => await _notificationManager.ShowAsync(clickContent), null);
        }
    }
}
