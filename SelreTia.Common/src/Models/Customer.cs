/*
 * Customer record that holds name, address, contact and account data. It derives from BaseEntity,
 * so every setter raises a change notification through OnPropertyChanged, even when the new value
 * equals the old one. The AccountNumber setter also notifies the derived ShortAccountNumber.
 * ContractNumbers and FirstContractNumber carry [NotMapped], so a mapper that honours the
 * attribute leaves them out of the table. Clone builds a new instance by assigning every property,
 * including the base audit fields, through the same setters.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;


namespace SelreTia.Common.Models;

public class Customer : BaseEntity
{
    public Customer()
    {
    }

    private int _id;
    public int Id
    {
        get => _id;
        set
        {
            _id = value;
            OnPropertyChanged(nameof(Id));
        }
    }

    private string _title;
    public string Title
    {
        get => _title;
        set
        {
            _title = value;
            OnPropertyChanged(nameof(Title));
        }
    }

    private string _firstName;
    public string FirstName
    {
        get => _firstName;
        set
        {
            _firstName = value;
            OnPropertyChanged(nameof(FirstName));
        }
    }

    private string _lastName;
    public string LastName
    {
        get => _lastName;
        set
        {
            _lastName = value;
            OnPropertyChanged(nameof(LastName));
        }
    }
    
    /// <summary>
    /// Address, mail, PKK and account fields start as empty strings, while the name, phone, trade
    /// register and note fields start as null, so checks for missing values must handle both forms.
    /// </summary>
    private string _street = "";
    public string Street
    {
        get => _street;
        set
        {
            _street = value;
            OnPropertyChanged(nameof(Street));
        }
    }
    
    private string _streetNo = "";
    public string StreetNo
    {
        get => _streetNo;
        set
        {
            _streetNo = value;
            OnPropertyChanged(nameof(StreetNo));
        }
    }
    
    private string _zip = "";
    public string Zip
    {
        get => _zip;
        set
        {
            _zip = value;
            OnPropertyChanged(nameof(Zip));
        }
    }
    
    private string _city = "";
    public string City
    {
        get => _city;
        set
        {
            _city = value;
            OnPropertyChanged(nameof(City));
        }
    }
    
    private string _mail = "";
    public string Mail
    {
        get => _mail;
        set
        {
            _mail = value;
            OnPropertyChanged(nameof(Mail));
        }
    }
    
    private string _pkk = "";
    public string PKK
    {
        get => _pkk;
        set
        {
            _pkk = value;
            OnPropertyChanged(nameof(PKK));
        }
    }

    private string _accountNumber = "";
    public string AccountNumber
    {
        get => _accountNumber;
        set
        {
            _accountNumber = value;
            OnPropertyChanged(nameof(AccountNumber));
            // ShortAccountNumber has no backing field and is computed from AccountNumber, so this
            // second notification is the only way bound views learn that it changed too.
            OnPropertyChanged(nameof(ShortAccountNumber));
        }
    }

    public string ShortAccountNumber
    {
        get
        {
            // Returns the last four characters when the value is longer than four and the whole
            // value otherwise: "1234567890" gives "7890", "123" stays "123", and null gives an
            // empty string.
            if (AccountNumber == null) return string.Empty;
            if (AccountNumber.Length > 4)
            {
                return AccountNumber.Substring(AccountNumber.Length - 4);
            }

            return AccountNumber;
        }
    }
    
    private string _mobilNumber;
    public string MobilNumber
    {
        get => _mobilNumber;
        set
        {
            _mobilNumber = value;
            OnPropertyChanged(nameof(MobilNumber));
        }
    }
    
    /// <summary>
    /// The list starts empty rather than null, and [NotMapped] keeps it out of database mapping, so
    /// its contents do not come from mapped columns.
    /// </summary>
    private List<string> _contractNumbers = new List<string>();
    [NotMapped]
    public List<string> ContractNumbers
    {
        get => _contractNumbers;
        set
        {
            _contractNumbers = value;
            OnPropertyChanged(nameof(ContractNumbers));
        }
    }
    /// <summary>
    /// Yields the first contract number, or an empty string when the list is null or empty.
    /// </summary>
    [NotMapped]
    public string FirstContractNumber => ContractNumbers?.FirstOrDefault() ?? string.Empty;
    /// <summary>
    /// True only when ContractNumbers has two or more entries; a null list lifts Count to null, and
    /// null &gt; 1 evaluates to false.
    /// </summary>
    public bool HasMoreThanOneMobileNumbers => ContractNumbers?.Count > 1;
    
    private string _privateNumber;
    public string PrivateNumber
    {
        get => _privateNumber;
        set
        {
            _privateNumber = value;
            OnPropertyChanged(nameof(PrivateNumber));
        }
    }

    private string _officeNumber;
    public string OfficeNumber
    {
        get => _officeNumber;
        set
        {
            _officeNumber = value;
            OnPropertyChanged(nameof(OfficeNumber));
        }
    }

    /// <summary>
    /// Nullable, so a customer can have no birth date, unlike the non-nullable User.BirthDate.
    /// </summary>
    private DateOnly? _birthDate;
    public DateOnly? BirthDate
    {
        get => _birthDate;

        set
        {
            _birthDate = value;
            OnPropertyChanged(nameof(BirthDate));
        }
    }
    
    private string _tradeRegisterNumber;
    public string TradeRegisterNumber
    {
        get => _tradeRegisterNumber;
        set
        {
            _tradeRegisterNumber = value;
            OnPropertyChanged(nameof(TradeRegisterNumber));
        }
    }
    
    private string _note;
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
    /// Each property is copied through its setter, so the clone raises a notification for each one.
    /// Strings and dates are immutable, but ContractNumbers is assigned by reference, so the clone
    /// and the original share one list and a number added to either shows in both.
    /// </summary>
    public Customer Clone()
    {
        return new Customer()
        {
            UniqueIdentifier = UniqueIdentifier,
            CreateDate = CreateDate,
            UpdateDate = UpdateDate,
            DeleteDate = DeleteDate,
            DeletedBy = DeletedBy,
            Id = Id,
            Title = Title,
            FirstName = FirstName,
            LastName = LastName,
            Street = Street,
            StreetNo = StreetNo,
            Zip = Zip,
            City = City,
            Mail = Mail,
            PKK = PKK,
            AccountNumber = AccountNumber,
            ContractNumbers = ContractNumbers,
            MobilNumber = MobilNumber,
            PrivateNumber = PrivateNumber,
            OfficeNumber = OfficeNumber,
            BirthDate = BirthDate,
            TradeRegisterNumber = TradeRegisterNumber,
            Note = Note
        };
    }
}
