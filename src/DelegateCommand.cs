using System;
using System.Windows.Input;

namespace MapInfo.MiPro.Samples.CommandEditor
{
  /// <summary>
  /// A command that hands its parameter to a handler, and can always execute.
  /// </summary>
  public class DelegateCommand : ICommand
  {
    private readonly Action<object> _execute;

    public DelegateCommand(Action<object> execute)
    {
      _execute = execute;
    }

    // CanExecute never changes, so the event is never raised.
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
      _execute(parameter);
    }
  }
}
