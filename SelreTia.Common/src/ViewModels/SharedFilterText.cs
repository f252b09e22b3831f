/*
 * Holds a single filter string; SetProperty raises PropertyChanged only when the new text differs
 * from the stored one.
 */
using SelreTia.Common.Interfaces;

namespace SelreTia.Common.ViewModels
{
    public class SharedFilterText: ViewModelBase, ISharedFilterText
    {
        private string _text;

        public string Text
        {
            get => _text;
            set => SetProperty(ref _text, value);
        }
    }
}
