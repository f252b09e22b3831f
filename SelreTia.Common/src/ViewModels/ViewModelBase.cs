/*
 * Base class for view models: derived setters call SetProperty, which stores the value and raises
 * PropertyChanged only when EqualityComparer<T>.Default sees a change.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SelreTia.Common.ViewModels
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Returns false and raises nothing for an equal value, e.g. setting "a" over "a"; the
        /// property name comes from CallerMemberName.
        /// </summary>
        protected virtual bool SetProperty<T>(ref T member, T value,
            [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(member, value)) return false;
            member = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
