/*
 * Holds one contract record as a bindable model. Every property setter stores its backing field
 * and raises a change notification through OnPropertyChanged from the base class, so a bound view
 * refreshes after each edit. Most setters skip the notification when the new value equals the old
 * one, but Note, PerformedBy, SubscriptionId, ContractDetails, DeviceDescription and DeviceNumber
 * notify on every assignment. Members marked NotMapped (first and last name, the selection flag,
 * and the derived CustomerName and IsCreated) stay out of the Entity Framework mapping and live
 * only in memory. Clone builds a separate copy, and UpdateFrom writes another instance's values
 * into this one through the same setters.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelreTia.Common.Models
{
    /// <summary>
    /// UniqueIdentifier, CreateDate, UpdateDate, DeleteDate, DeletedBy and OnPropertyChanged come
    /// from BaseEntity, and both Clone and UpdateFrom read or write those inherited members.
    /// </summary>
    public class Contract : BaseEntity
    {
        /// <summary>
        /// Null means no contract type is set. The setter compares with !=, so a move between null
        /// and a value, in either direction, also raises the notification.
        /// </summary>
        private ContractType? _contractType;
        public int Id { get; set; }
        public ContractType? ContractType
        {
            get => _contractType;
            set
            {
                if (_contractType != value)
                {
                    _contractType = value;
                    OnPropertyChanged(nameof(ContractType));
                }
            }
        }
        /// <summary>
        /// Plain auto-property with no change notification, so a bound view does not see changes
        /// made in code. It is not stored in the database and is carried only by Clone and
        /// UpdateFrom.
        /// </summary>
        [NotMapped]
        public bool IsSelected { get; set; }

        private string _firstName = "";
        [NotMapped]
        public string FirstName
        {
            get => _firstName;
            set
            {
                if (_firstName != value)
                {
                    _firstName = value;
                    OnPropertyChanged(nameof(FirstName));
                    // CustomerName is computed and has no setter of its own, so it is announced
                    // here; without this a view bound to it would keep showing the old full name.
                    OnPropertyChanged(nameof(CustomerName));
                }
            }
        }
        private string _lastName = "";
        [NotMapped]
        public string LastName
        {
            get => _lastName;
            set
            {
                if (_lastName != value)
                {
                    _lastName = value;
                    OnPropertyChanged(nameof(LastName));
                    // Same reason as in FirstName: announces the computed CustomerName so its
                    // binding refreshes.
                    OnPropertyChanged(nameof(CustomerName));
                }
            }
        }
        /// <summary>
        /// Joins the two names with a space and trims the ends, so a missing part leaves no stray
        /// space. For example, FirstName "" and LastName "B" give " B", which trims to "B"; both
        /// empty gives "".
        /// </summary>
        [NotMapped]
        public string CustomerName => (FirstName + " " + LastName).Trim();


        /// <summary>
        /// Foreign key for Customer
        /// </summary>
        private int _customerId;

        /// <summary>
        /// A plain int, so it holds 0 until a value is assigned.
        /// </summary>
        public int CustomerId
        {
            get => _customerId;
            set
            {
                if (_customerId != value)
                {
                    _customerId = value;
                    OnPropertyChanged(nameof(CustomerId));
                }
            }
        }


        /// <summary>
        /// Date when the contract was created/signed
        /// </summary>
        private DateOnly? _contractDate;
        /// <summary>
        /// All four contract dates are nullable DateOnly values, so null marks a date that is not
        /// set. Each of them notifies only on a real change.
        /// </summary>
        public DateOnly? ContractDate
        {
            get => _contractDate;
            set
            {
                if (_contractDate != value)
                {
                    _contractDate = value;
                    OnPropertyChanged(nameof(ContractDate));
                }
            }
        }

        /// <summary>
        /// Contract start date
        /// </summary>
        private DateOnly? _startDate;

        public DateOnly? StartDate
        {
            get => _startDate;
            set
            {
                if (_startDate != value)
                {
                    _startDate = value;
                    OnPropertyChanged(nameof(StartDate));
                }
            }
        }

        /// <summary>
        /// Contract end date
        /// </summary>
        private DateOnly? _endDate;

        public DateOnly? EndDate
        {
            get => _endDate;
            set
            {
                if (_endDate != value)
                {
                    _endDate = value;
                    OnPropertyChanged(nameof(EndDate));
                }
            }
        }

        /// <summary>
        /// Contract extension until date
        /// </summary>
        private DateOnly? _extensionDate;
        public DateOnly? ExtensionDate
        {
            get => _extensionDate;
            set
            {
                if (_extensionDate != value)
                {
                    _extensionDate = value;
                    OnPropertyChanged(nameof(ExtensionDate));
                }
            }
        }

        /// <summary>
        /// Mobile phone number or IMEI (International Mobile Equipment Identity)
        /// </summary>
        private string _mobilNumberOrImei = "";
        public string MobilNumberOrImei
        {
            get => _mobilNumberOrImei;
            set
            {
                if (_mobilNumberOrImei != value)
                {
                    _mobilNumberOrImei = value;
                    OnPropertyChanged(nameof(MobilNumberOrImei));
                }
            }
        }

        /// <summary>
        /// Name/description of the contract
        /// </summary>
        private string _contractName = "";

        public string ContractName
        {
            get => _contractName;
            set
            {
                if (_contractName != value)
                {
                    _contractName = value;
                    OnPropertyChanged(nameof(ContractName));
                }
            }
        }

        /// <summary>
        /// Tariff name/plan
        /// </summary>
        private string _tariff = "";

        public string Tariff
        {
            get => _tariff;
            set
            {
                if (_tariff != value)
                {
                    _tariff = value;
                    OnPropertyChanged(nameof(Tariff));
                }
            }
        }

        /// <summary>
        /// Import PDF filename
        /// </summary>
        private string _importPdfFileName = "";

        public string ImportPdfFileName
        {
            get => _importPdfFileName;
            set
            {
                if (_importPdfFileName != value)
                {
                    _importPdfFileName = value;
                    OnPropertyChanged(nameof(ImportPdfFileName));
                }
            }
        }

        /// <summary>
        /// Additional notes about the contract
        /// </summary>
        private string _note = "";

        /// <summary>
        /// Unlike the guarded setters above, this one raises the notification even when the same
        /// text is assigned again.
        /// </summary>
        public string Note
        {
            get => _note;
            set
            {
                _note = value;
                OnPropertyChanged(nameof(Note));
            }
        }

        /// <summary>
        /// Who the Contract Performed By
        /// </summary>
        private string _performedBy = "";

        /// <summary>
        /// Fires on every assignment, like Note. The same holds for SubscriptionId,
        /// ContractDetails, DeviceDescription and DeviceNumber below.
        /// </summary>
        public string PerformedBy
        {
            get { return _performedBy; }
            set
            {
                _performedBy = value;
                OnPropertyChanged(nameof(PerformedBy));
            }
        }

        private string _subscriptionId = "";

        public string SubscriptionId
        {
            get => _subscriptionId;
            set
            {
                _subscriptionId = value;
                OnPropertyChanged(nameof(SubscriptionId));
            }
        }

        private string _contractDetails = "";

        public string ContractDetails
        {
            get => _contractDetails;
            set
            {
                _contractDetails = value;
                OnPropertyChanged(nameof(ContractDetails));
            }
        }

        private string _deviceDescription = "";

        public string DeviceDescription
        {
            get => _deviceDescription;
            set
            {
                _deviceDescription = value;
                OnPropertyChanged(nameof(DeviceDescription));
            }
        }

        private string _deviceNumber = "";
        public string DeviceNumber
        {
            get => _deviceNumber;
            set
            {
                _deviceNumber = value;
                OnPropertyChanged(nameof(DeviceNumber));
            }
        }

        private string _contractOptions = "";
        public string ContractOptions
        {
            get => _contractOptions;
            set
            {
                if (_contractOptions != value)
                {
                    _contractOptions = value;
                    OnPropertyChanged(nameof(ContractOptions));
                }
            }

        }

        /// <summary>
        /// A plain int that defaults to 0, with no range check in the setter.
        /// </summary>
        private int _provisionClass;
        public int ProvisionClass
        {
            get => _provisionClass;
            set
            {
                if (_provisionClass != value)
                {
                    _provisionClass = value;
                    OnPropertyChanged(nameof(ProvisionClass));
                }
            }
        }

        /// <summary>
        /// Null stays distinct from 0 here, so a move from null to 0 counts as a change and
        /// notifies.
        /// </summary>
        private decimal? _netRevenuePerMonth;
        public decimal? NetRevenuePerMonth
        {
            get => _netRevenuePerMonth;
            set
            {
                if (_netRevenuePerMonth != value)
                {
                    _netRevenuePerMonth = value;
                    OnPropertyChanged(nameof(NetRevenuePerMonth));
                }
            }
        }
        
        /// <summary>
        /// True once CreateDate holds anything other than its type's default value. A new Contract
        /// whose CreateDate was never assigned reports false.
        /// </summary>
        [NotMapped]
        public bool IsCreated => CreateDate != default;

        /// <summary>
        /// The result carries the same Id and UniqueIdentifier as the source, so it identifies the
        /// same record. The initializer runs the setters on the new object, but nothing is
        /// subscribed yet, so no notification reaches an outside listener.
        /// </summary>
        public Contract Clone()
        {
            return new Contract
            {
                UniqueIdentifier = UniqueIdentifier,
                CreateDate = CreateDate,
                UpdateDate = UpdateDate,
                DeleteDate = DeleteDate,
                DeletedBy = DeletedBy,

                Id = Id,
                ContractType = ContractType,
                IsSelected = IsSelected,
                FirstName = FirstName,
                LastName = LastName,
                CustomerId = CustomerId,
                ContractDate = ContractDate,
                StartDate = StartDate,
                EndDate = EndDate,
                ExtensionDate = ExtensionDate,
                MobilNumberOrImei = MobilNumberOrImei,
                ContractName = ContractName,
                Tariff = Tariff,
                Note = Note,
                ImportPdfFileName = ImportPdfFileName,
                PerformedBy = PerformedBy,
                SubscriptionId = SubscriptionId,
                ContractDetails = ContractDetails,
                DeviceDescription = DeviceDescription,
                DeviceNumber = DeviceNumber,
                ContractOptions = ContractOptions,
                ProvisionClass = ProvisionClass,
                NetRevenuePerMonth = NetRevenuePerMonth
            };
        }

        /// <summary>
        /// Copies the values of other into this existing instance instead of replacing it, so
        /// anything bound to this object keeps its reference and receives notifications.
        /// </summary>
        public void UpdateFrom(Contract other)
        {
            // A null argument leaves every property unchanged and raises nothing.
            if (other == null) return;

            // Identity and Id are overwritten too, so after the call this instance represents the
            // record of other. DeleteDate and DeletedBy are not copied and keep this instance's
            // values.
            UniqueIdentifier = other.UniqueIdentifier;

            Id = other.Id;
            ContractType = other.ContractType;
            IsSelected = other.IsSelected;
            // FirstName is set before LastName, so when both differ CustomerName is announced
            // twice, the first time with the new first name and the old last name.
            FirstName = other.FirstName;
            LastName = other.LastName;
            CustomerId = other.CustomerId;
            ContractDate = other.ContractDate;
            StartDate = other.StartDate;
            EndDate = other.EndDate;
            ExtensionDate = other.ExtensionDate;
            MobilNumberOrImei = other.MobilNumberOrImei;
            ContractName = other.ContractName;
            Tariff = other.Tariff;
            Note = other.Note;
            // CreateDate is copied, so IsCreated follows the value from other. It does not
            // announce itself here, so a binding to IsCreated is not told of the change.
            CreateDate = other.CreateDate;
            UpdateDate = other.UpdateDate;
            ImportPdfFileName = other.ImportPdfFileName;
            PerformedBy = other.PerformedBy;
            SubscriptionId = other.SubscriptionId;
            ContractDetails = other.ContractDetails;
            DeviceDescription = other.DeviceDescription;
            DeviceNumber = other.DeviceNumber;
            ContractOptions = other.ContractOptions;
            ProvisionClass = other.ProvisionClass;
            NetRevenuePerMonth = other.NetRevenuePerMonth;
        }
    }
}
