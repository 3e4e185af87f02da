using System.Windows.Input;

namespace BraveTor.Commons
{
    /// <summary>
    /// Command without a parameter. With no canExecute the command is always enabled.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute();

        public void Execute(object parameter) => _execute();
    }

    /// <summary>
    /// Command whose parameter is passed on as T. A null parameter is passed as default(T).
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Predicate<T> _canExecute;

        public RelayCommand(Action<T> execute, Predicate<T> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter == null ? default : (T)parameter);

        public void Execute(object parameter) => _execute(parameter == null ? default : (T)parameter);
    }

    /// <summary>
    /// Command for an event handled in the view model, e.g. (sender, MouseButtonEventArgs). The
    /// view passes both values as the parameter object[] { sender, e }.
    /// </summary>
    public class RelayCommand<T1, T2> : ICommand
    {
        private readonly Action<T1, T2> _execute;

        public RelayCommand(Action<T1, T2> execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter)
        {
            object[] args = (object[])parameter;
            _execute((T1)args[0], (T2)args[1]);
        }
    }
}
