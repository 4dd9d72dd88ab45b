using System;
using System.Windows.Input;

namespace weldaVo.iwFilePicker.Common
{
    /// <summary>A command that runs an action; bound to buttons and menu items in XAML.</summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action _execute;

        public DelegateCommand(Action execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute();
    }
}
