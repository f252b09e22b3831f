/*
 * Base for titled chart models: Title is fixed at construction, and replacing Series raises
 * PropertyChanged so bound chart views pick up the new array.
 */
using LiveChartsCore;
using LiveChartsCore.VisualElements;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SelreTia.Models
{
    public abstract class ChartData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        public string Title { get; }

        public ISeries[] Series
        {
            get => _series;
            set
            {
                _series = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts as an empty array, so readers never see null before the first assignment.
        /// </summary>
        private ISeries[] _series = Array.Empty<ISeries>();

        protected ChartData(string title)
        {
            Title = title;
        }

        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
