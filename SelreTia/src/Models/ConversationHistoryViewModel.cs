/*
 * Holds conversation history entries from the scoped history service and exposes them through a
 * filtered collection view for binding. The view filters by the words typed into FilterText and by
 * the done state chosen with DoneIndex, and changing either re-evaluates the filter. Text changes
 * are debounced: each change restarts a 300 ms timer, and only the last one refreshes the view,
 * posted to the synchronization context captured at construction. LoadDataAsync must run first,
 * because until then the view is unset and every refresh is skipped.
 */
using SelreTia.Common.Interfaces;
using SelreTia.Common.Models;
using SelreTia.Helper;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;

namespace SelreTia.Models
{
    public class ConversationHistoryViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Captured when the view model is constructed. The debounced refresh is posted here
        /// instead of running on the thread of the timer continuation.
        /// </summary>
        private readonly SynchronizationContext _syncContext = SynchronizationContext.Current;
        private bool _isLoading;
        private ObservableCollection<ConversationHistory> _conversationHistoryList = null!;
        private ICollectionView _filteredConversationHistory = null!;
        /// <summary>
        /// 0 shows only open entries, 1 shows only done entries, and any other value shows all of
        /// them. The default 2 therefore shows everything.
        /// </summary>
        private int _doneIndex = 2;
        private CancellationTokenSource? _debounceToken;

        public event PropertyChangedEventHandler? PropertyChanged;

        public ICollectionView FilteredConversationHistory => _filteredConversationHistory;

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }



        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public async Task LoadDataAsync()
        {
            IsLoading = true;
            try
            {
                var list = await ScopedServiceHelper.GetScopedService<IConversationHistoryService>().GetAllConversationHistoryAsync();
                // Each load builds a new collection, takes its default view and attaches the
                // filter. FilteredConversationHistory has no setter, so the change is announced
                // explicitly below.
                _conversationHistoryList = new(list);
                _filteredConversationHistory = CollectionViewSource.GetDefaultView(_conversationHistoryList);
                _filteredConversationHistory.Filter = FilterConversationHistory;
                UpdateStatus();
                OnPropertyChanged(nameof(FilteredConversationHistory));
            }
            finally
            {
                // Reset in finally, so IsLoading also returns to false when the service call
                // throws.
                IsLoading = false;
            }
        }

        private bool FilterConversationHistory(object obj)
        {
            if (obj is not ConversationHistory conversationHistory)
                return false;

            // Every space-separated word must occur, ignoring case, in at least one of phone
            // number, customer name, message or note. For example, "Meier Rückruf" keeps an entry
            // only if both words are found, possibly in different fields.
            if (!string.IsNullOrEmpty(FilterText) &&
                !FilterText.Split(' ').All(filter =>
                conversationHistory.PhoneNumber?.Contains(filter, StringComparison.OrdinalIgnoreCase) == true ||
                conversationHistory.CustomerName?.Contains(filter, StringComparison.OrdinalIgnoreCase) == true ||
                conversationHistory.Message?.Contains(filter, StringComparison.OrdinalIgnoreCase) == true ||
                conversationHistory.Note?.Contains(filter, StringComparison.OrdinalIgnoreCase) == true))
                return false;

            switch (_doneIndex)
            {
                case 0:
                    return !conversationHistory.Done;
                case 1:
                    return conversationHistory.Done;
                default:
                    return true;
            }
        }

        public async Task UpdateConversationHistoryAsync(ConversationHistory conversationHistory)
        {
            if (conversationHistory == null)
                throw new ArgumentNullException(nameof(conversationHistory));

            await ScopedServiceHelper.GetScopedService<IConversationHistoryService>().UpdateConversationHistoryAsync(conversationHistory);
            // Refreshing after the save lets an entry whose done flag or text changed leave or
            // join the current view.
            FilteredHistoryRefresh();
        }

        public int DoneIndex
        {
            get { return _doneIndex; }
            set
            {
                if (_doneIndex == value)
                    return;

                _doneIndex = value;
                OnPropertyChanged(nameof(DoneIndex));
                FilteredHistoryRefresh();
            }
        }

        private void FilteredHistoryRefresh()
        {
            // Before LoadDataAsync the view is null, so refreshes triggered by DoneIndex or
            // FilterText do nothing.
            if (_filteredConversationHistory == null)
                return;
            _filteredConversationHistory.Refresh();
            UpdateStatus();
        }

        private string _filterText;
        public string FilterText
        {
            get => _filterText;
            set
            {
                _filterText = value;
                OnPropertyChanged(nameof(FilterText));
                _debounceToken?.Cancel(); // letzte Suche abbrechen
                _debounceToken = new CancellationTokenSource();
                Task.Delay(300, _debounceToken.Token).ContinueWith(t =>
                {
                    // ContinueWith also runs when the delay is cancelled, so a superseded change
                    // must stop here instead of refreshing.
                    if (t.IsCanceled) return;
                    _syncContext.Post(_ => FilteredHistoryRefresh(), null); // Filter anwenden im UI-Thread nach kurzer Still-Zeit
                });
            }
        }

        private void UpdateStatus()
        {
            var _ = _filteredConversationHistory;
        }

    }
}
