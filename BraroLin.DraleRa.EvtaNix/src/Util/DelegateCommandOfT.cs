using System;
using System.Windows.Input;

namespace BraroLin.DraleRa.EvtaNix.Util
{
    /// <summary>
    /// Same as DelegateCommand, except the execute delegate takes the command parameter cast to T.
    /// The can-execute predicate still takes no argument and ignores the parameter.
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Func<bool> _canExecuteMethod;

        private readonly Action<T> _executeMethod;

        //
        // Summary:
        //     Creates an instance of command.
        //
        // Parameters:
        //   executeMethod:
        //     Delegate method of '(T) => void' signature that should be called when command
        //     is executed.
        //
        //   canExecuteMethod:
        //     Delegate method of '() => bool' signature that should be called to check if command
        //     can be executed for given command parameter.
        //
        // Exceptions:
        //   System.ArgumentNullException:
        public DelegateCommand(Action<T> executeMethod, Func<bool> canExecuteMethod = null)
        {
            if (executeMethod == null)
            {
                throw new ArgumentNullException("executeMethod");
            }

            _executeMethod = executeMethod;
            _canExecuteMethod = canExecuteMethod;
        }

        //
        // Summary:
        //     Forwards the subscribed handlers to the System.Windows.Input.CommandManager.RequerySuggested
        //     event.
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }

            remove { CommandManager.RequerySuggested -= value; }
        }

        //
        // Summary:
        //     Determines if command can be executed.
        //
        // Parameters:
        //   parameter:
        //     Data used by the command. If the command does not require data to be passed, this
        //     object can be set to a null reference
        //
        // Returns:
        //     True if command can be executed; otherwise false.
        public bool CanExecute(object parameter = null)
        {
            return _canExecuteMethod == null || _canExecuteMethod();
        }

        //
        // Summary:
        //     Executes the command using passed parameter.
        //
        // Parameters:
        //   parameter:
        //     Parameter to use when executing command.
        public void Execute(T parameter)
        {
            _executeMethod(parameter);
        }

        //
        // Summary:
        //     Executes the command using passed parameter.
        //
        // Parameters:
        //   parameter:
        //     Parameter to use when executing command.
        public void Execute(object parameter)
        {
            Execute((T) parameter);
        }
    }
}
