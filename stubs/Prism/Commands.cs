// Stand-in for Prism's DelegateCommand (Prism.Commands), which is not served. Written from the program's callers.
using System.Windows.Input;

namespace Prism.Commands
{
    /// <summary>
    /// Runs the given action. Unlike Prism's version, it takes no can-execute check, so CanExecute
    /// is always true.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action _execute;

        public DelegateCommand(Action executeMethod) => _execute = executeMethod;

        public event EventHandler CanExecuteChanged;

        public void Execute() => _execute();

        bool ICommand.CanExecute(object parameter) => true;

        void ICommand.Execute(object parameter) => Execute();
    }

    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public DelegateCommand(Action<T> executeMethod) => _execute = executeMethod;

        public event EventHandler CanExecuteChanged;

        public void Execute(T parameter) => _execute(parameter);

        bool ICommand.CanExecute(object parameter) => true;

        void ICommand.Execute(object parameter) => _execute(parameter is T value ? value : default);
    }
}
