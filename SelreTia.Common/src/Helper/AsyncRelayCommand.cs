/*
 * Wraps an asynchronous delegate as a WPF ICommand that cannot be started again while an earlier
 * run is still awaiting. It reports state changes through CommandManager's global requery
 * mechanism.
 */
using System.Windows.Input;

namespace SelreTia.Common.Helper
{
    public class AsyncRelayCommand : ICommand
    {
        private readonly Func<object, Task> _execute;
        private readonly Predicate<object> _canExecute;
        /// <summary>
        /// Set before the await and cleared in the finally block, so CanExecute stays false for the
        /// whole run, even if the delegate throws.
        /// </summary>
        private bool _isExecuting;

        /// <summary>
        /// Handlers are attached to CommandManager.RequerySuggested instead of a per-command list,
        /// so RaiseCanExecuteChanged makes WPF requery every command, not only this one.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public AsyncRelayCommand(Func<object, Task> execute, Predicate<object> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return !_isExecuting && (_canExecute == null || _canExecute(parameter));
        }

        public async void Execute(object parameter)
        {
            if (!CanExecute(parameter))
                return;

            _isExecuting = true;
            RaiseCanExecuteChanged();

            try
            {
                await _execute(parameter);
            }
            finally
            {
                _isExecuting = false;
                RaiseCanExecuteChanged();
            }
        }

        public void RaiseCanExecuteChanged()
        {
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
