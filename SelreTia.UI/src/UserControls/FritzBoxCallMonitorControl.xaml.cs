/*
 * Turns events from a FritzBoxCallMonitor into notification cards in the "WindowArea" area and
 * into conversation-history records. Start creates and subscribes one monitor, Stop detaches it,
 * and unloading the control calls Stop. An incoming or outgoing event looks up the customer by
 * number, adds a history entry and shows a card that never expires. Connect then records the start
 * time, and disconnect writes either a no-conversation note or the call duration back to that
 * entry. The call in progress lives in shared fields, and connect and disconnect await
 * _callStarted so they read what the start handler set; each card kind's Guid is kept so the next
 * event can close that card.
 */
using Notifications.Wpf.Core;
using Notifications.Wpf.Core.Controls;

using SelreTia.Common.Interfaces;
using SelreTia.Common.Models;
using SelreTia.Common.Monitoring;

using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace SelreTia.UI.UserControls
{
    /// <summary>
    /// Interaktionslogik für FritzBoxCallMonitorControl.xaml
    /// </summary>
    public partial class FritzBoxCallMonitorControl : UserControl
    {
        /// <summary>
        /// Null while not monitoring. Start only creates a monitor when this is null and Stop
        /// clears it, so this control subscribes at most one monitor at a time.
        /// </summary>
        private FritzBoxCallMonitor? _fritzBoxCallMonitor;

        /// <summary>
        /// Optional. When null, GetCustomer returns null, so cards show only the number and no
        /// link.
        /// </summary>
        public ICustomerService? CustomerService;        
        /// <summary>
        /// Optional. When null, no history entry is added, so _conversationHistory stays null and
        /// disconnect skips its update.
        /// </summary>
        public IConversationHistoryService? ConversationHistoryService;

        /// <summary>
        /// Raised with the current call's number when the link on a customer card is clicked.
        /// </summary>
        public event EventHandler<string>? PhoneNumberClicked;

        /// <summary>
        /// Set on connect and cleared at the end of disconnect; null at disconnect means the call
        /// was never answered.
        /// </summary>
        private DateTime? _callConnectedStartTime = null;
        /// <summary>
        /// Customer of the current call, set by the incoming or outgoing handler and only replaced
        /// by the next one. The history entry below is cleared after each disconnect.
        /// </summary>
        private Customer? _callConnectedCustomer = null;
        private ConversationHistory? _conversationHistory = null;

        /// <summary>
        /// All cards appear at the top right.
        /// </summary>
        private readonly NotificationManager _notificationManager = new NotificationManager(NotificationPosition.TopRight);

        /// <summary>
        /// Identifier of the last card of each kind, handed to CloseNotification by later events;
        /// Guid.Empty means no card of that kind was shown yet, so closing is skipped.
        /// </summary>
        private Guid _callIncoming = Guid.Empty;
        private Guid _callOutgoing = Guid.Empty;
        private Guid _callConnected = Guid.Empty;
        private Guid _callDisconnected = Guid.Empty;

        /// <summary>
        /// Number of the current call, read by GetMessage and by the link handler.
        /// </summary>
        private string _callConnectedPhoneNumber = "";

        /// <summary>
        /// Completes once the incoming or outgoing handler has looked up the caller, written the
        /// history entry and shown its card. Connect and disconnect wait for it.
        /// </summary>
        private Task _callStarted = Task.CompletedTask;

        public FritzBoxCallMonitorControl()
        {
            InitializeComponent();

            // Leaving the visual tree stops monitoring, which also shows the "Monitoring beendet"
            // card.
            Unloaded += FritzBoxCallMonitorControl_Unloaded;
        }

        public async Task Start()
        {
            // Calling Start again while a monitor exists does nothing.
            if (_fritzBoxCallMonitor != null)
                return;

            _fritzBoxCallMonitor = new FritzBoxCallMonitor();
            // Handlers are attached before StartListening, so events raised once listening begins
            // reach them.
            _fritzBoxCallMonitor.IncomingCall += Monitor_IncomingCall;
            _fritzBoxCallMonitor.CallConnected += Monitor_CallConnected;
            _fritzBoxCallMonitor.CallDisconnected += Monitor_CallDisconnected;
            _fritzBoxCallMonitor.OutgoingCall += Monitor_OutgoingCall;
            _fritzBoxCallMonitor.MonitoringStarted += Monitor_MonitoringStarted;
            _fritzBoxCallMonitor.MonitorError += Monitor_MonitorError;
            await _fritzBoxCallMonitor.StartListening();
        }

        public void Stop()
        {
            // Without a monitor nothing happens and no card is shown.
            if (_fritzBoxCallMonitor == null)
                return;

            // Any exception while detaching or stopping is swallowed; finally still clears the
            // field so a later Start can create a fresh monitor.
            try
            {
                _fritzBoxCallMonitor.IncomingCall -= Monitor_IncomingCall;
                _fritzBoxCallMonitor.CallConnected -= Monitor_CallConnected;
                _fritzBoxCallMonitor.CallDisconnected -= Monitor_CallDisconnected;
                _fritzBoxCallMonitor.OutgoingCall -= Monitor_OutgoingCall;
                _fritzBoxCallMonitor.MonitoringStarted -= Monitor_MonitoringStarted;
                _fritzBoxCallMonitor.MonitorError -= Monitor_MonitorError;
                _fritzBoxCallMonitor.StopListening();             
            }
            catch (Exception) { }
            finally
            {
                _fritzBoxCallMonitor = null;
            }

            // Shown after every Stop that had a monitor, even if stopping threw.
            var notificationContent = new NotificationContent
            {
                Title = "FritzBox Connection-Monitor",
                Message = "Monitoring beendet!",
                Type = NotificationType.Warning,
            };

            _notificationManager?.ShowAsync(notificationContent
            , areaName: "WindowArea"
            , expirationTime: TimeSpan.FromSeconds(20)
            );
        }

        private void FritzBoxCallMonitorControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Stop();
        }

        /// <summary>
        /// ToString gives the exception type, message and stack trace, all shown in an error card
        /// for 30 seconds.
        /// </summary>
        private void Monitor_MonitorError(object? sender, Exception e)
        {
            var notificationContent = new NotificationContent
            {
                Title = "FritzBox Fehler",
                Message = e.ToString(),
                Type = NotificationType.Error,
            };

            _notificationManager?.ShowAsync(notificationContent
            , areaName: "WindowArea"
            , expirationTime: TimeSpan.FromSeconds(30)
            );
        }

        private void Monitor_MonitorMessage(object? sender, string e)
        {
            var notificationContent = new NotificationContent
            {
                Title = "FritzBox Message",
                Message = e.ToString(),
                Type = NotificationType.Warning,
            };

            _notificationManager?.ShowAsync(notificationContent
            , areaName: "WindowArea"
            , expirationTime: TimeSpan.FromSeconds(30)
            );           
        }

        /// <summary>
        /// Shows the text the monitor sends on start as an information card for 20 seconds.
        /// </summary>
        private void Monitor_MonitoringStarted(object? sender, string e)
        {
            var notificationContent = new NotificationContent
            {
                Title = "FritzBox Connection-Monitor",
                Message = e.ToString(),
                Type = NotificationType.Information,
            };

            _notificationManager?.ShowAsync(notificationContent
            , areaName: "WindowArea"
            , expirationTime: TimeSpan.FromSeconds(20)
            );
        }

        private async void Monitor_IncomingCall(object? sender, CallEventArgs e)
        {
            // Closes the cards of an earlier call before this one is shown.
            CloseNotification(_callConnected);
            CloseNotification(_callOutgoing);
            CloseNotification(_callDisconnected);

            _callConnectedPhoneNumber = e.PhoneNumber;
            // The gate is replaced before the first await, so a connect or disconnect arriving
            // during the lookup waits for this call rather than for the already finished task of
            // the previous one.
            var callStarted = new TaskCompletionSource();
            _callStarted = callStarted.Task;

            // Numbers shorter than five characters, or a missing CustomerService, give null here.
            _callConnectedCustomer = await GetCustomer(_callConnectedPhoneNumber);

            // First and last name joined by one space; an empty string when no customer was found.
            string customerName = _callConnectedCustomer != null ? _callConnectedCustomer.FirstName + " " + _callConnectedCustomer.LastName : "";                                                        

            var result = await AddConversationHistory(_callConnectedPhoneNumber
                , _callConnectedCustomer?.Id
                , customerName
                , ConversationHistoryType.CallIncoming
                , "Eingehender Anruf");

            // Only a successful add is kept; otherwise _conversationHistory is left unchanged.
            if(result != null && result.Success)
                _conversationHistory = result.Data;

            // The link is shown only when a customer was found, since the link handler reports
            // that customer's number.
            var notificationContent = new NotificationContent
            {
                Title = "Eingehender Anruf",
                Message = GetMessage(),
                ShowLink = (_callConnectedCustomer != null),
                Type = NotificationType.IncomingCall
            };

            if(_callConnectedCustomer != null)
                notificationContent.PersonLinkClicked += Content_PersonLinkClicked;


            // A new id for each card. With the MaxValue expiry the card stays until connect,
            // disconnect or an outgoing call closes it by this id.
            _callIncoming = Guid.NewGuid();
            _notificationManager?.ShowAsync(_callIncoming, notificationContent
            , areaName: "WindowArea"
            , expirationTime: TimeSpan.MaxValue //Muss sein!!! sonst stürzt er bei Answer ab.
            );
            // Releases the connect and disconnect handlers waiting on _callStarted, only after the
            // history entry exists and the card has been requested.
            callStarted.SetResult();
        }

        /// <summary>
        /// There is no lookup here. The customer and number are the ones found by the preceding
        /// incoming or outgoing call handler, which is waited for.
        /// </summary>
        private async void Monitor_CallConnected(object? sender, CallEventArgs e)
        {
            // Waits for the start handler, so the customer, number and history entry are set
            // before this card is built.
            await _callStarted;
            CloseNotification(_callIncoming);
            CloseNotification(_callOutgoing);
            CloseNotification(_callDisconnected);

            var notificationContent = new NotificationContent
            {
                Title = "Anruf angenommen",
                Message = GetMessage(),
                ShowLink = (_callConnectedCustomer != null),
                Type = NotificationType.Answer
            };

            if(_callConnectedCustomer != null)
                notificationContent.PersonLinkClicked += Content_PersonLinkClicked;

            // Marks the call as answered; disconnect uses it both to pick the ended-call branch
            // and to compute the duration.
            _callConnectedStartTime = DateTime.Now;

            _callConnected = Guid.NewGuid();
            _notificationManager?.ShowAsync(_callConnected, notificationContent
            , areaName: "WindowArea"
            , expirationTime: TimeSpan.MaxValue
            );
        }

        private async void Monitor_CallDisconnected(object? sender, CallEventArgs e)
        {
            // Same wait as in connect, so the history entry to update is already stored.
            await _callStarted;
            CloseNotification(_callConnected);
            CloseNotification(_callIncoming);
            CloseNotification(_callOutgoing);

            // No start time means connect never fired for this call, so it ended without a
            // conversation.
            if (_callConnectedStartTime == null)
            {
                var unansweredCallContent = new NotificationContent
                {
                    Title = "Anruf ohne Gespräch beendet!",
                    Message = GetMessage() ?? "",
                    ShowLink = (_callConnectedCustomer != null),
                    Type = NotificationType.Cancel
                };

                if (_callConnectedCustomer != null)
                    unansweredCallContent.PersonLinkClicked += Content_PersonLinkClicked;

                // Marks the stored entry as ended without conversation; its duration stays 0 as
                // set when it was created.
                if (_conversationHistory != null)
                {
                    _conversationHistory.Note = "Anruf ohne Gespräch beendet";
                    await ConversationHistoryService.UpdateConversationHistoryAsync(_conversationHistory);
                }

                // Unlike the start and connect cards, end cards expire after five seconds.
                _callDisconnected = Guid.NewGuid();
                _notificationManager?.ShowAsync(_callDisconnected, unansweredCallContent
                    , areaName: "WindowArea"
                    , expirationTime: TimeSpan.FromSeconds(5)
                );

                // Cleared so a later disconnect without a new start does not update this entry
                // again; the start time is already null on this path.
                _conversationHistory = null;
                return;
            }

            // For example, a start at 10:00:00 and an end at 10:01:15 give 75 seconds, formatted
            // "01:15". The format has no hours, so 1 h 2 min 5 s shows as "02:05".
            TimeSpan duration = DateTime.Now - _callConnectedStartTime.Value;
            string durationFormattet = duration.ToString(@"mm\:ss");
            var endedCallContent = new NotificationContent
            {
                Title = "Anruf beendet",
                Message = GetMessage() + "\n\nZeit: " + durationFormattet,
                ShowLink = (_callConnectedCustomer != null),
                Type = NotificationType.Cancel
            };

            if (_callConnectedCustomer != null)
                endedCallContent.PersonLinkClicked += Content_PersonLinkClicked;

            if (_conversationHistory != null)
            {
                // The cast drops the fraction, so 75.9 seconds is stored as 75.
                _conversationHistory.CallDurationTime = (int)duration.TotalSeconds;
                await ConversationHistoryService.UpdateConversationHistoryAsync(_conversationHistory);
            }

            _callDisconnected = Guid.NewGuid();
            _notificationManager?.ShowAsync(_callDisconnected, endedCallContent
                , areaName: "WindowArea"
                , expirationTime: TimeSpan.FromSeconds(5)
            );

            // Reset so the next call counts as unanswered until its own connect.
            _callConnectedStartTime = null;
            _conversationHistory = null;
        }

        /// <summary>
        /// Mirrors the incoming handler, storing the entry as CallOutgoing and showing a plain
        /// notification card.
        /// </summary>
        private async void Monitor_OutgoingCall(object? sender, CallEventArgs e)
        {
            CloseNotification(_callConnected);
            CloseNotification(_callIncoming);
            CloseNotification(_callDisconnected);

            _callConnectedPhoneNumber = e.PhoneNumber;
            var callStarted = new TaskCompletionSource();
            // As in the incoming handler, the gate is replaced before any await.
            _callStarted = callStarted.Task;

            _callConnectedCustomer = await GetCustomer(_callConnectedPhoneNumber);
            string customerName = _callConnectedCustomer != null ? _callConnectedCustomer.FirstName + " " + _callConnectedCustomer.LastName : "";

            var result = await AddConversationHistory(_callConnectedPhoneNumber
                , _callConnectedCustomer?.Id
                , customerName
                , ConversationHistoryType.CallOutgoing
                , "Ausgehender Anruf");

            if (result != null && result.Success)
                _conversationHistory = result.Data;

            var notificationContent = new NotificationContent
            {
                Title = "Ausgehender Anruf",
                Message = GetMessage(),
                ShowLink = (_callConnectedCustomer != null),
                Type = NotificationType.Notification
            };

            if(_callConnectedCustomer !=null)
                notificationContent.PersonLinkClicked += Content_PersonLinkClicked;

            _callOutgoing = Guid.NewGuid();
            _notificationManager?.ShowAsync(_callOutgoing, notificationContent
            , areaName: "WindowArea"
            , expirationTime: TimeSpan.MaxValue
            );
            callStarted.SetResult();
        }

        /// <summary>
        /// async void, so callers start the close without waiting for it. An empty id means there
        /// is no card of that kind to close.
        /// </summary>
        private async void CloseNotification(Guid notificationGuid)
        {
            if (notificationGuid == Guid.Empty)
                return;

            await _notificationManager.CloseAsync(notificationGuid);
            notificationGuid = Guid.Empty;
        }

        /// <summary>
        /// Chains three cards for the given number: the first card's callback shows a second card,
        /// and that card's callback shows a third. The first two never expire.
        /// </summary>
        public async Task Notific(string phoneNumber)
        {
            var content = new NotificationContent
            {
                Title = "Notification in window",
                Message = phoneNumber,
                Type = NotificationType.IncomingCall
            };

            var identifier = Guid.NewGuid();

            var clickContent = new NotificationContent
            {
                Title = "Clicked!",
                Message = $"Window notification with identifier\n{phoneNumber}\nwas clicked!",
                Type = NotificationType.Answer
            };

            var disconnectContent = new NotificationContent
            {
                Title = "Clicked!",
                Message = $"Window notification with identifier\n{phoneNumber}\nwas clicked!",
                Type = NotificationType.Cancel
            };

            await _notificationManager.ShowAsync(identifier, content, areaName: "WindowArea"
                , expirationTime: TimeSpan.MaxValue //Muss sein!!! sonst stürzt er bei Answer ab.
                , async (identifier) =>
                    {
                        await _notificationManager.ShowAsync(clickContent
                        , areaName: "WindowArea"
                        , expirationTime: TimeSpan.MaxValue //Muß sein!!!
                        , async () =>
                            {
                                   await _notificationManager.ShowAsync(disconnectContent);
                            }
                        );
                    }
            );
        }        

        private async Task<Customer?> GetCustomer(string phoneNumber)
        {
            // A missing service or a number shorter than five characters skips the lookup; "1234"
            // gives null without a query.
            if (CustomerService == null || phoneNumber.Length < 5)
                return null;
                        
            return await CustomerService.GetCustomerByPhoneNumberAsync(phoneNumber);
        }

        /// <summary>
        /// Builds a new entry with duration 0, an empty note and the current local time. Returns
        /// null when no history service is set; otherwise it returns the service's result, which
        /// callers check for Success before using Data.
        /// </summary>
        private async Task<Common.Services.ServiceResult<ConversationHistory>?> AddConversationHistory(string phoneNumber, int? customerId, string? customerName, ConversationHistoryType conversationHistoryType, string message)
        {
            if (ConversationHistoryService == null)
                return null;

            var conversationHistory = new ConversationHistory
            {
                PhoneNumber = phoneNumber,
                CustomerId = customerId,
                ConversationHistoryType = conversationHistoryType,
                CallDurationTime = 0,
                CustomerName = customerName,
                CreateDateTime = DateTime.Now,
                Message = message,
                Note = "",
            };

            return await ConversationHistoryService.AddConversationHistoryAsync(conversationHistory);
        }

        /// <summary>
        /// Without a customer the message is just the number, which is empty before the first call.
        /// With a customer it is a block of number, name, street and house number, then zip and
        /// city, separated by line breaks.
        /// </summary>
        private string? GetMessage()
        {
            var customer = _callConnectedCustomer;

            if (customer == null)             
                return _callConnectedPhoneNumber;

            return $"\nNummer: {_callConnectedPhoneNumber}\n\n{customer.FirstName} {customer.LastName}\n{customer.Street} {customer.StreetNo}\n\n{customer.Zip} {customer.City}";
        }

        private void Content_PersonLinkClicked(object? sender, EventArgs e)
        {
            // Sends the number held at click time, not a number captured when the card was
            // created.
            PhoneNumberClicked?.Invoke(this, _callConnectedPhoneNumber);
        }

        /// <summary>
        /// Shows a card that never expires, with the link enabled; clicking the link opens a
        /// message box. It uses the same title as the error card.
        /// </summary>
        public void TestNotification(string message)
        {
            var notificationContent = new NotificationContent
            {
                Title = "FritzBox Fehler",
                Message = message,
                ShowLink = true,
                Type = NotificationType.Information
            };

            notificationContent.PersonLinkClicked += (s, e) =>
            {
                MessageBox.Show("Link clicked!");
            };

            _notificationManager?.ShowAsync(notificationContent
            , areaName: "WindowArea"
            , expirationTime: TimeSpan.MaxValue
            );
        }
    }
}
