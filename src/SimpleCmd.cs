/*
 * Wraps a parameterless action as an always-executable ICommand for binding; the command parameter
 * is ignored and a null action does nothing.
 */
using System;
using System.Windows.Input;

namespace Fenvovan.LORRERIX.PostProcessor
{
    public class SimpleCmd : ICommand
    {
        private readonly Action _cmd;

        public SimpleCmd(Action a)
        {
            _cmd = a;
        }

        public void Execute(object parameter) => _cmd?.Invoke();
        public bool CanExecute(object parameter) => true;
        public event EventHandler CanExecuteChanged;
    }
}
