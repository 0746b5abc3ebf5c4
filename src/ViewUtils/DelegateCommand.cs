using System;
using System.Windows.Input;

namespace MediaController.ViewUtils
{
    /// <summary>
    /// A command that runs the given method. It can always execute, so CanExecuteChanged is never
    /// raised.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action executeMethod;

        public DelegateCommand(Action executeMethod)
        {
            this.executeMethod = executeMethod;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            executeMethod();
        }
    }

    /// <summary>
    /// A command that runs the given method with the command parameter cast to T.
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> executeMethod;

        public DelegateCommand(Action<T> executeMethod)
        {
            this.executeMethod = executeMethod;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            executeMethod((T)parameter);
        }
    }
}
