using System.ComponentModel;

namespace SelreTia.Common.Interfaces;

/// <summary>
/// Shared contract for filter text view models across programs.
/// </summary>
public interface ISharedFilterText : INotifyPropertyChanged
{
    /// <summary>
    /// Filter text entered by the user.
    /// </summary>
    string Text { get; set; }
}
