/*
 * User account record derived from BaseEntity. It holds personal data, a login name, contact data
 * with confirmation flags, password fields, an access token and employment dates. Every setter
 * raises a change notification through OnPropertyChanged without comparing against the old value,
 * and no setter updates any other property. Clone builds a new instance from all of these
 * properties plus the base audit fields.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace SelreTia.Common.Models;

public class User : BaseEntity
{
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
    /// Non-nullable, so an unset birth date reads as DateOnly.MinValue, unlike the nullable
    /// Customer.BirthDate.
    /// </summary>
    private DateOnly _birthDate;
    public DateOnly BirthDate
    {
        get => _birthDate;
        set
        {
            _birthDate = value;
            OnPropertyChanged(nameof(BirthDate));
        }
    }
    
    private string _userName;
    public string UserName
    {
        get => _userName;
        set
        {
            _userName = value;
            OnPropertyChanged(nameof(UserName));
        }
    }

    private bool _isLocked;
    public bool IsLocked
    {
        get => _isLocked;
        set
        {
            _isLocked = value;
            OnPropertyChanged(nameof(IsLocked));
        }
    }

    private string _salesNumber;
    public string SalesNumber
    {
        get => _salesNumber;
        set
        {
            _salesNumber = value;
            OnPropertyChanged(nameof(SalesNumber));
        }
    }
    
    private string _email;
    public string Email
    {
        get => _email;
        set
        {
            _email = value;
            OnPropertyChanged(nameof(Email));
        }
    }

    /// <summary>
    /// This flag is independent of Email; changing Email through its setter does not reset it.
    /// </summary>
    private bool _isEmailConfirmed;
    public bool IsEmailConfirmed
    {
        get => _isEmailConfirmed;
        set
        {
            _isEmailConfirmed = value;
            OnPropertyChanged(nameof(IsEmailConfirmed));
        }
    }
    
    private string _mobileNumber;
    public string MobileNumber
    {
        get => _mobileNumber;
        set
        {
            _mobileNumber = value;
            OnPropertyChanged(nameof(MobileNumber));
        }
    }
    
    /// <summary>
    /// Likewise independent of MobileNumber: assigning a new number leaves the confirmation flag as
    /// it was.
    /// </summary>
    private bool _isMobileNumberConfirmed;
    public bool IsMobileNumberConfirmed
    {
        get => _isMobileNumberConfirmed;
        set
        {
            _isMobileNumberConfirmed = value;
            OnPropertyChanged(nameof(IsMobileNumberConfirmed));
        }
    }
    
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
    
    private string _password;
    public string Password
    {
        get => _password;
        set
        {
            _password = value;
            OnPropertyChanged(nameof(Password));
        }
    }
    
    /// <summary>
    /// InitPassword and InitPasswordCreateDate are set separately and neither setter updates the
    /// other, so callers must keep the pair consistent.
    /// </summary>
    private string _initPassword;
    public string InitPassword
    {
        get => _initPassword;
        set
        {
            _initPassword = value;
            OnPropertyChanged(nameof(InitPassword));
        }
    }

    private DateTime? _initPasswordCreateDate;
    public DateTime? InitPasswordCreateDate
    {
        get => _initPasswordCreateDate;
        set
        {
            _initPasswordCreateDate = value;
            OnPropertyChanged(nameof(InitPasswordCreateDate));
        }
    }
    
    /// <summary>
    /// HiredDate is non-nullable and reads as DateOnly.MinValue when unset, while DismissedDate
    /// below may be null.
    /// </summary>
    private DateOnly _hiredDate;
    public DateOnly HiredDate
    {
        get => _hiredDate;
        set
        {
            _hiredDate = value;
            OnPropertyChanged(nameof(HiredDate));
        }
    }
        
    private DateOnly? _dismissedDate;
    public DateOnly? DismissedDate
    {
        get => _dismissedDate;

        set
        {
            _dismissedDate = value;
            OnPropertyChanged(nameof(DismissedDate));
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
    /// AccessToken and AccessTokenCreateDate also have independent setters, so storing a token does
    /// not stamp its creation date.
    /// </summary>
    private string _accessToken;
    public string AccessToken
    {
        get => _accessToken;
        set
        {
            _accessToken = value;
            OnPropertyChanged(nameof(AccessToken));
        }
    }
    
    private DateTime? _accessTokenCreateDate;
    public DateTime? AccessTokenCreateDate
    {
        get => _accessTokenCreateDate;
        set
        {
            _accessTokenCreateDate = value;
            OnPropertyChanged(nameof(AccessTokenCreateDate));
        }
    }

    private DateTime? _lastMobileAccessDate;
    public DateTime? LastMobileAccessDate
    {
        get => _lastMobileAccessDate;
        set
        {
            _lastMobileAccessDate = value;
            OnPropertyChanged(nameof(LastMobileAccessDate));
        }
    }
    
    /// <summary>
    /// Every copied member is a string, bool or date value, so the clone shares no mutable state
    /// with the original. The copy includes Password, InitPassword and AccessToken. Each assignment
    /// goes through a setter and so raises notifications on the new object.
    /// </summary>
    public User Clone()
    {
        return new User()
        {
            UniqueIdentifier = UniqueIdentifier,
            CreateDate = CreateDate,
            UpdateDate = UpdateDate,
            DeleteDate = DeleteDate,
            DeletedBy = DeletedBy,
            Title = Title,
            FirstName = FirstName,
            LastName = LastName,
            BirthDate = BirthDate,
            UserName = UserName,
            IsLocked = IsLocked,
            SalesNumber = SalesNumber,
            Email = Email,
            IsEmailConfirmed = IsEmailConfirmed,
            MobileNumber = MobileNumber,
            IsMobileNumberConfirmed = IsMobileNumberConfirmed,
            PrivateNumber = PrivateNumber,
            Password = Password,
            InitPassword = InitPassword,
            InitPasswordCreateDate = InitPasswordCreateDate,
            HiredDate = HiredDate,
            DismissedDate = DismissedDate,
            Note = Note,
            AccessToken = AccessToken,
            AccessTokenCreateDate = AccessTokenCreateDate,
            LastMobileAccessDate = LastMobileAccessDate
        };
    }
}
