/*
 * Holds one conversation history entry as a bindable model that implements INotifyPropertyChanged
 * directly instead of inheriting it. Each setter stores the value and raises PropertyChanged. Only
 * ConversationHistoryType skips the event when the value is unchanged; every other setter fires on
 * each assignment. A new instance gets a fresh Guid as UniqueIdentifier, and the other fields
 * start at their defaults.
 */
using System;
using System.ComponentModel;

namespace SelreTia.Common.Models
{
    public class ConversationHistory : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// The null-conditional invoke makes the call a no-op when nothing is subscribed. The event
        /// args carry the property name, so a listener can refresh just that property.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// FK / PK
        /// </summary>
        public Guid UniqueIdentifier { get; set; } = Guid.NewGuid();

        /// <summary>
        /// Starts at the zero value of ConversationHistoryType. This is the only setter in the
        /// class that compares before notifying.
        /// </summary>
        private ConversationHistoryType _conversationHistoryType = default;
        public ConversationHistoryType ConversationHistoryType
        {
            get => _conversationHistoryType;
            set
            {
                if (_conversationHistoryType != value)
                {
                    _conversationHistoryType = value;
                    OnPropertyChanged(nameof(ConversationHistoryType));
                }
            }
        }


        private string? _phoneNumber;
        public string? PhoneNumber
        {
            get => _phoneNumber;
            set
            {
                _phoneNumber = value;
                OnPropertyChanged(nameof(PhoneNumber));
            }
        }

        /// <summary>
        /// Nullable, unlike Contract.CustomerId, so an entry can exist with no customer linked.
        /// </summary>
        private int? _customerId;
        public int? CustomerId
        {
            get => _customerId;
            set
            {
                _customerId = value;
                OnPropertyChanged(nameof(CustomerId));
            }
        }

        private string? _customerName;
        public string? CustomerName
        {
            get => _customerName;
            set
            {
                _customerName = value;
                OnPropertyChanged(nameof(CustomerName));
            }
        }

        private DateTime _createDateTime;
        public DateTime CreateDateTime
        {
            get => _createDateTime;
            set
            {
                _createDateTime = value;
                OnPropertyChanged(nameof(CreateDateTime));
            }
        }

        /// <summary>
        /// Starts at 0, and the setter accepts any int, including negative values.
        /// </summary>
        private int _callDurationTime = 0;
        public int CallDurationTime
        {
            get => _callDurationTime;
            set
            {
                _callDurationTime = value;
                OnPropertyChanged(nameof(CallDurationTime));
            }
        }

        private string? _message;
        public string? Message
        {
            get => _message;
            set
            {
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        private string? _note;
        public string? Note
        {
            get => _note;
            set
            {
                _note = value;
                OnPropertyChanged(nameof(Note));
            }
        }

        /// <summary>
        /// False for a new entry; the setter notifies even when the same value is assigned again.
        /// </summary>
        private bool _done = false;
        public bool Done
        {
            get => _done;
            set
            {
                _done = value;
                OnPropertyChanged(nameof(Done));
            }
        }
    }
}
