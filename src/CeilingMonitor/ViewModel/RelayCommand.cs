/*
 * Wraps an execute delegate and an optional predicate as a WPF ICommand. Handlers added to
 * CanExecuteChanged are passed straight to CommandManager.RequerySuggested, so WPF decides when
 * bound controls ask CanExecute again.
 */
using System;
using System.Windows.Input;

namespace CeilingMonitor.ViewModel
{
    /// <summary>
    /// A command that calls the given delegates. CanExecute is asked again whenever WPF suggests
    /// a requery.
    /// </summary>
    public class RelayCommand : ICommand
    {
        readonly Action<object> execute;
        readonly Predicate<object> canExecute;

        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            // With no predicate given, the command is enabled for every parameter.
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
