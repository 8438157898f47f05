using System;
using System.Windows.Input;

namespace BraroLin.DraleRa.EvtaNix.Util
{
    //
    // Summary:
    //     Stateless wrapper for sending specified actions to specified receivers.
    public class DelegateCommand : ICommand
    {
        private readonly Func<bool> _canExecuteMethod;

        private readonly Action _executeMethod;

        //
        // Summary:
        //     Creates an instance of command.
        //
        // Parameters:
        //   executeMethod:
        //     Delegate method of '() => void' signature that should be called when command is
        //     executed.
        //
        //   canExecuteMethod:
        //     Delegate method of '() => bool' signature that should be called to check if command
        //     can be executed for given command parameter.
        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod = null)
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
            add
            {
                CommandManager.RequerySuggested += value;
            }

            remove
            {
                CommandManager.RequerySuggested -= value;
            }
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
        public bool CanExecute(object parameter)
        {
            // A command created without a predicate can always execute. The parameter is ignored
            // here too.
            return _canExecuteMethod == null || _canExecuteMethod();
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
            _executeMethod();
        }
    }
}
