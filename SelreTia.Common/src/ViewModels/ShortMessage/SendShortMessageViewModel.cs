/*
 * Backs an SMS form: the user either types a number or picks a contract recipient from a list
 * filtered by free text, writes a message and sends it through Connection, and a successful send
 * is logged to the conversation history. Each input setter raises PropertyChanged for itself and
 * for the computed CanSendSms, which SendSmsCommand uses as its can-execute check.
 * LoadContractRecipientsAsync fills ContractRecipients and reformats mobile numbers. It then
 * refreshes View, whose filter reads SearchText and the selected recipient. ShowStatus sets the
 * status text on the UI dispatcher and clears it five seconds later unless newer text has replaced
 * it.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using SelreTia.Common.Helper;
using SelreTia.Common.Interfaces;
using SelreTia.Common.Fenrotec.API;
using SelreTia.Common.Models;

namespace SelreTia.Common.ViewModels.ShortMessage;

/// <summary>
/// ViewModel für das Versenden von SMS
/// </summary>
public class SendShortMessageViewModel : INotifyPropertyChanged
    
{
    private readonly ICustomerService _customerService;
    private readonly IConversationHistoryService _conversationHistoryService;

    public ICommand SendSmsCommand { get; }
    public ICommand RefreshRecipientsCommand { get; }

    /// <summary>
    /// Starts from the value stored in KeyValueHelper, and the setter writes each change back
    /// there.
    /// </summary>
    private string _senderId = KeyValueHelper.Instance.SenderId;
    public string SenderId
    {
        get => _senderId;
        set
        {
            if (_senderId == value)
                return;
            _senderId = value;
            KeyValueHelper.Instance.SenderId = value;
            OnPropertyChanged(nameof(SenderId));
            OnPropertyChanged(nameof(CanSendSms));
        }
    }

    private string _receiverNumber = "";
    public string ReceiverNumber
    {
        get => _receiverNumber;
        set
        {
            if (_receiverNumber == value)
                return;
            _receiverNumber = value;
            OnPropertyChanged(nameof(ReceiverNumber));
            OnPropertyChanged(nameof(CanSendSms));
        }
    }

    private string _messageText = "";
    public string MessageText
    {
        get => _messageText;
        set
        {
            if (_messageText == value)
                return;
            // MessageLength and ContainsUnicodeCharacters are computed from the text, so they are
            // announced here too.
            _messageText = value;
            OnPropertyChanged(nameof(MessageText));
            OnPropertyChanged(nameof(CanSendSms));
            OnPropertyChanged(nameof(MessageLength));
            OnPropertyChanged(nameof(ContainsUnicodeCharacters));
        }
    }

    private bool _isManualEntry = true;
    /// <summary>
    /// Switching mode clears the other mode's input: true drops the selected recipient, false
    /// empties the typed number. IsValidRecipient reads only this flag, not IsContractSelection.
    /// </summary>
    public bool IsManualEntry
    {
        get => _isManualEntry;
        set
        {
            if (_isManualEntry == value)
                return;
            _isManualEntry = value;
            OnPropertyChanged(nameof(IsManualEntry));
            OnPropertyChanged(nameof(CanSendSms));
            if (value)
            {
                SelectedContractRecipient = null;
            }
            else
            {
                ReceiverNumber = "";
            }
        }
    }

    private bool _isContractSelection;
    public bool IsContractSelection
    {
        get => _isContractSelection;
        set
        {
            if (_isContractSelection == value)
                return;
            _isContractSelection = value;
            OnPropertyChanged(nameof(IsContractSelection));
            OnPropertyChanged(nameof(CanSendSms));
        }
    }
    
    private bool _loadingCredits;
    public bool LoadingCredits
    {
        get => _loadingCredits;
        set
        {
            if (_loadingCredits == value)
                return;
            _loadingCredits = value;
            OnPropertyChanged(nameof(LoadingCredits));
        }
    }

    private ShortMessageContractRecipient? _selectedContractRecipient;
    /// <summary>
    /// Selecting a recipient copies its DisplayText into SearchText, which makes the filter show
    /// only that recipient; setting null leaves SearchText as it is.
    /// </summary>
    public ShortMessageContractRecipient? SelectedContractRecipient
    {
        get => _selectedContractRecipient;
        set
        {
            if (_selectedContractRecipient == value)
                return;

            _selectedContractRecipient = value;
            OnPropertyChanged(nameof(SelectedContractRecipient));
            OnPropertyChanged(nameof(CanSendSms));
            if (value != null)
            {
                SearchText = _selectedContractRecipient.DisplayText;

                OnPropertyChanged(nameof(SearchText));
            }
        }
    }

    private string _searchText = "";
    /// <summary>
    /// Clearing the text is ignored while a recipient is selected, so that recipient's text stays
    /// in place; any other change refreshes View so that FilterPredicate runs again.
    /// </summary>
    public string SearchText
    {
        get => _searchText;
        set
        {
            if (_searchText == value || (value == "" && _selectedContractRecipient != null))
                return;

            _searchText = value;
            OnPropertyChanged(nameof(SearchText));
            View?.Refresh();
        }
    }

    private bool _isSending;
    /// <summary>
    /// While true, CanSendSms is false, so the command cannot start a second send.
    /// </summary>
    public bool IsSending
    {
        get => _isSending;
        set
        {
            if (_isSending == value)
                return;
            _isSending = value;
            OnPropertyChanged(nameof(IsSending));
            OnPropertyChanged(nameof(CanSendSms));
        }
    }

    private string _statusMessage = "";
    public string StatusMessage
    {
        get => _statusMessage;
        set
        {
            if (_statusMessage == value)
                return;
            _statusMessage = value;
            OnPropertyChanged(nameof(StatusMessage));
            OnPropertyChanged(nameof(HasStatusMessage));
        }
    }

    private Color _statusColor = Colors.Black;
    public Color StatusColor
    {
        get => _statusColor;
        set
        {
            if (_statusColor == value)
                return;
            _statusColor = value;
            OnPropertyChanged(nameof(StatusColor));
        }
    }

    private bool _showPackageOverview;
    public bool ShowPackageOverview
    {
        get => _showPackageOverview;
        set
        {
            if (_showPackageOverview == value)
                return;
            _showPackageOverview = value;
            OnPropertyChanged(nameof(ShowPackageOverview));
        }
    }

    public bool HasStatusMessage => !string.IsNullOrEmpty(StatusMessage);

    /// <summary>
    /// View is built on the instance present at construction, which is why
    /// LoadContractRecipientsAsync refills this collection in place instead of replacing it.
    /// </summary>
    private ObservableCollection<ShortMessageContractRecipient> _contractRecipients = new();
    public ObservableCollection<ShortMessageContractRecipient> ContractRecipients
    {
        get => _contractRecipients;
        set
        {
            if (_contractRecipients == value)
                return;
            _contractRecipients = value;
            OnPropertyChanged(nameof(ContractRecipients));
        }
    }

    public ShortMessageContractRecipient? GetShortMessageContractRecipientByContractId(int contractId)
    {
        // Returns the first recipient with that contract id, or null when there is none.
        return ContractRecipients.FirstOrDefault(c => c.ContractId == contractId);
    }

    public System.ComponentModel.ICollectionView View { get; set; }
    
    private ObservableCollection<Contract> _contractList;

    public ObservableCollection<Contract> ContractList
    {
        get => _contractList;
        set
        {
            if (_contractList == value)
                return;
            _contractList = value;
            OnPropertyChanged(nameof(ContractList));
        }
    }
    // Computed properties
    public bool CanSendSms =>
        !IsSending &&
        !string.IsNullOrWhiteSpace(SenderId) &&
        !string.IsNullOrWhiteSpace(MessageText) &&
        MessageText.Length <= 1600 &&
        IsValidRecipient();

    /// <summary>
    /// Counts UTF-16 code units, so an emoji counts as two; CanSendSms applies its 1600 limit to
    /// the same Length.
    /// </summary>
    public int MessageLength => MessageText?.Length ?? 0;

    /// <summary>
    /// Any character outside 7-bit ASCII, such as ä or €, makes this true.
    /// </summary>
    public bool ContainsUnicodeCharacters =>
        MessageText != null && Regex.IsMatch(MessageText, @"[^\x00-\x7F]");

    // Events
    public event PropertyChangedEventHandler? PropertyChanged;


    /// <summary>
    /// The default collection view is shared by every binding to ContractRecipients, so the filter
    /// set here applies to all of them.
    /// </summary>
    public SendShortMessageViewModel(ICustomerService customerService,
        IConversationHistoryService conversationHistoryService)
    {
        _customerService = customerService;
        _conversationHistoryService = conversationHistoryService;
        View = CollectionViewSource.GetDefaultView(ContractRecipients);
        View.Filter = FilterPredicate;
        SendSmsCommand = new RelayCommand(async _ => await SendSmsAsync(), _ => CanSendSms);
        RefreshRecipientsCommand = new RelayCommand(async _ => await LoadContractRecipientsAsync());
    }

    /// <summary>
    /// Splits the search text on spaces and requires each word to appear, ignoring case, in at
    /// least one plain or combined field. The words may match different fields: 10115 and haupt
    /// match a recipient with zip 10115 on Hauptstraße.
    /// </summary>
    private bool FilterPredicate(object obj)
    {
        if (obj is not ShortMessageContractRecipient c)
            return false;

        if (string.IsNullOrWhiteSpace(SearchText))
            return true;

        // Wenn ein Kunde ausgewählt ist und der Text genau dem angezeigten Text entspricht,
        // zeige nur diesPerson an
        if (_selectedContractRecipient != null && SearchText == _selectedContractRecipient.DisplayText)
            return ReferenceEquals(c, _selectedContractRecipient);

        // Sonst normale Suche durchführen
        var firstName = c.FirstName ?? string.Empty;
        var lastName = c.LastName ?? string.Empty;
        var city = c.City ?? string.Empty;
        var street = c.Street ?? string.Empty;
        var streetNo = c.StreetNo ?? string.Empty;
        var zip = c.Zip ?? string.Empty;
        var phone = c.MobilNumber ?? string.Empty;

        // Erstelle verschiedene Kombinationen für die Suche
        var fullName = $"{firstName} {lastName}".Trim();
        var fullAddress = $"{street} {streetNo}, {zip} {city}".Trim();
        var streetAndNo = $"{street} {streetNo}".Trim();
        var zipAndCity = $"{zip} {city}".Trim();

        var searchableTexts = new[]
        {
            firstName,
            lastName,
            fullName,
            city,
            street,
            streetNo,
            zip,
            phone,
            fullAddress,
            streetAndNo,
            zipAndCity
        };

        // Teile den Suchtext in einzelne Wörter auf
        var searchTerms = SearchText.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

        // Prüfe ob ALLE Suchbegriffe in mindestens einem der durchsuchbaren Texte gefunden werden
        return searchTerms.All(searchTerm =>
            searchableTexts.Any(text =>
                text.Contains(searchTerm, StringComparison.CurrentCultureIgnoreCase)));
    }

    /// <summary>
    /// A manual number must be an optional + followed by 2 to 15 digits with a non-zero first
    /// digit, and no spaces or dashes. For example +4912345678 passes and 01712345678 fails.
    /// </summary>
    private bool IsValidRecipient()
    {
        if (IsManualEntry)
        {
            return !string.IsNullOrWhiteSpace(ReceiverNumber) &&
                   Regex.IsMatch(ReceiverNumber, @"^\+?[1-9]\d{1,14}$");
        }

        // Aus Liste Auswahl sicherstellen, dass es auch einen Empfänger gibt
        return SelectedContractRecipient != null;
    }

    /// <summary>
    /// Numbers are reformatted before the collection is touched, so an error from the service call
    /// leaves the current list as it is; afterwards the list is cleared and refilled in place.
    /// </summary>
    public async Task LoadContractRecipientsAsync()
    {
        try
        {
            ShowStatus("Lade Verträge...", Colors.Blue);

            var recipients = await _customerService.GetAllMessageContractRecipientsAsync();
            foreach (var recipient in recipients)
            {
                recipient.MobilNumber = FormatMobileNumber(recipient.MobilNumber);
            }


            ContractRecipients.Clear();
            foreach (var recipient in recipients)
                ContractRecipients.Add(recipient);

            View.Refresh();
            ClearStatus();
        }
        catch (Exception ex)
        {
            ShowStatus($"Fehler beim Laden der Verträge: {ex.Message}", Colors.Red);
        }
    }

    private async Task SendSmsAsync()
    {
        IsSending = true;
        ShowStatus("SMS wird versendet...", Colors.Blue);

        try
        {
            // Manual mode sends the typed number trimmed; list mode sends the number already
            // reformatted on load, or an empty string when nothing is selected.
            var recipientNumber =
                IsManualEntry ? ReceiverNumber.Trim() : SelectedContractRecipient?.MobilNumber ?? "";

            var connection = new Connection(null, null, null, null);
            var response = await connection.SendShortMessageAsync(recipientNumber, MessageText, SenderId.Trim(), "");

            // Only a positive part count counts as success; anything else shows the error message
            // or the status code from the response.
            if (response.Parts_count > 0)
            {
                var partsCount = response.Parts_count;

                ShowStatus($"SMS ({partsCount} Teil{(partsCount == 1 ? "" : "e")}) erfolgreich versendet!",
                    Colors.Green);

                // CustomerId and CustomerName come from the selected recipient and are null when
                // none is selected.
                await _conversationHistoryService.AddConversationHistoryAsync(new ConversationHistory
                {
                    ConversationHistoryType = ConversationHistoryType.SmsOutgoing,
                    PhoneNumber = recipientNumber,
                    CustomerId = SelectedContractRecipient?.CustomerId,
                    Message = MessageText,
                    CreateDateTime = DateTime.Now,
                    UniqueIdentifier = Guid.NewGuid(),
                    CustomerName = SelectedContractRecipient?.FullName,
                    Note = $"SMS-Teile: {partsCount}, Uuid: {response.Uuid}, BulkId: {response.Bulk_id}"
                });
            }

            else
            {
                var errorMessage = response.Is_error
                    ? response.Error_message ?? ""
                    : $"SMS konnte nicht versendet werden. Status: {response.Status_code}";
                ShowStatus(errorMessage,
                    Colors.Red);
            }
        }
        catch (Exception ex)
        {
            ShowStatus($"Fehler beim Versenden: {ex.Message}", Colors.Red);
        }
        finally
        {
            // Reset in finally so that CanSendSms can turn true again after an exception.
            IsSending = false;
        }
    }

    private void ClearForm()
    {
        MessageText = "";

        if (IsManualEntry)
        {
            ReceiverNumber = "";
        }
        else
        {
            SelectedContractRecipient = null;
        }
    }

    /// <summary>
    /// Dispatcher.Invoke runs synchronously on the UI thread, so status can be set from background
    /// continuations.
    /// </summary>
    private void ShowStatus(string message, Color color)
    {
        System.Windows.Application.Current.Dispatcher.Invoke(() =>
        {
            StatusMessage = message;
            StatusColor = color;
        });

        // 5 Sekunden anzeigen; eine inzwischen neuere Meldung bleibt stehen
        Task.Delay(5000).ContinueWith(_ =>
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                // Only the text is compared, so the same text shown again within five seconds is
                // cleared by the earlier timer.
                if (StatusMessage == message)
                    ClearStatus();
            });
        });
    }

    private void ClearStatus()
    {
        StatusMessage = "";
    }

    // Erweiterte Validierung für Telefonnummern
    private bool IsValidMobileNumber(string number)
    {
        if (string.IsNullOrWhiteSpace(number))
            return false;

        // Prüfe sowohl das Format +49 als auch 0049 oder 0 am Anfang
        return Regex.IsMatch(number, @"^(\+49|0049|0)?(15|16|17)\d{8,9}$") ||
               Regex.IsMatch(number, @"^\+?[1-9]\d{7,14}$"); // Internationales Format
    }


    // Formatiert die Nummer ins internationale Format
    private string FormatMobileNumber(string number)
    {
        // Null or blank input is returned unchanged; otherwise spaces and dashes are removed
        // first, so 0171 234-5678 becomes 01712345678 before the prefix checks.
        if (string.IsNullOrWhiteSpace(number))
            return number;

        // Entferne alle Leerzeichen und Bindestriche
        number = number.Replace(" ", "").Replace("-", "");

        // Wenn Nummer mit 015, 016 oder 017 beginnt (deutsche Mobilfunknummer)
        if (number.StartsWith("015") || number.StartsWith("016") || number.StartsWith("017"))
        {
            // Only the prefixes 015, 016 and 017 are treated this way: 01712345678 becomes
            // +491712345678.
            return "+49" + number.Substring(1); // Entferne führende 0
        }

        // Wenn Nummer mit 0049 beginnt, ersetze mit +49
        if (number.StartsWith("0049"))
        {
            // Substring(2) drops the two leading zeros, so 0049171 becomes +49171.
            return "+" + number.Substring(2);
        }

        // Wenn kein führendes + vorhanden, füge + hinzu
        if (!number.StartsWith("+"))
        {
            // Any other number gets a plus prefix as it is: 49171 becomes +49171 and 030123
            // becomes +030123.
            return "+" + number;
        }

        return number;
    }

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
