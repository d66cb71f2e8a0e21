/*
 * ICommand that runs a given action and reports a fixed CanExecute flag chosen at construction;
 * the flag is set only in the constructor, so CanExecute gives the same answer for every
 * parameter.
 */
using System;
using System.Windows.Input;

namespace WelvaTra.Shared.Revit
{
    /// <inheritdoc />
    public class CCommand : ICommand
    {
        /// <summary>
        /// May be null; Execute then does nothing.
        /// </summary>
        private readonly Action<object> _action;
        private bool _canExecute;

        /// <inheritdoc />
        public event EventHandler CanExecuteChanged;

        /// <inheritdoc />
        public CCommand(Action<object> action, bool canExecute)
        {
            _action = action;
            _canExecute = canExecute;
        }

        /// <inheritdoc />
        public void Execute(object parameter) => _action?.Invoke(parameter);

        /// <inheritdoc />
        public bool CanExecute(object parameter) => _canExecute;
    }
}
