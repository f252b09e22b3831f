/*
 * Gives derived models a random identifier and create, update and delete stamps. Each setter
 * raises PropertyChanged so a bound view refreshes, and subclasses call OnPropertyChanged from
 * their own setters.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SelreTia.Common.Models;

public class BaseEntity : INotifyPropertyChanged
{
    private System.DateTime _createDate;

    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// A new random Guid is assigned when the object is built; a loader that sets the property
    /// afterwards replaces it.
    /// </summary>
    public Guid UniqueIdentifier { get; set; } = Guid.NewGuid();

    /// <summary>
    /// When no argument is passed, CallerMemberName fills in the name of the calling property.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public System.DateTime CreateDate
    {
        get => _createDate;
        // Unlike the setters in BonusTarget, these raise PropertyChanged even when the new value
        // equals the old one.
        set
        {
            _createDate = value;
            OnPropertyChanged(nameof(CreateDate));
        }
    }

    private System.DateTime _updateDate;

    public System.DateTime UpdateDate
    {
        get => _updateDate;
        set
        {
            _updateDate = value;
            OnPropertyChanged(nameof(UpdateDate));
        }
    }

    private System.DateTime? _deleteDate;

    public System.DateTime? DeleteDate
    {
        get => _deleteDate;
        set
        {
            _deleteDate = value;
            OnPropertyChanged(nameof(DeleteDate));
        }
    }

    private string _deletedBy;

    public string DeletedBy
    {
        get => _deletedBy;
        set
        {
            _deletedBy = value;
            OnPropertyChanged(nameof(DeletedBy));
        }
    }
}
