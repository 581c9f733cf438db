/*
 * Wraps a delegate as a WPF ICommand. An optional predicate decides whether the command is
 * enabled, and WPF's CommandManager decides when that is asked again.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace Dial.PlugIns.Standard.Offline
{
   public class RelayCommand : ICommand
   {
      private readonly Action<object?> _execute;
      private readonly Predicate<object?>? _canExecute;

      public RelayCommand(Action<object?> execute) : this(execute, null) { }

      public RelayCommand(Action<object?> execute, Predicate<object?>? canExecute)
      {
         // A null action fails at construction rather than at the first Execute.
         _execute = execute ?? throw new ArgumentNullException(nameof(execute));
         _canExecute = canExecute;
      }

      [DebuggerStepThrough]
      public bool CanExecute(object? parameter) => _canExecute == null || _canExecute(parameter);

      public event EventHandler? CanExecuteChanged
      {
         // Handlers go to CommandManager.RequerySuggested, so WPF re-queries CanExecute after its
         // own input events. There is no method to raise the event by hand.
         add => CommandManager.RequerySuggested += value;
         remove => CommandManager.RequerySuggested -= value;
      }

      public void Execute(object? parameter) => _execute(parameter);
   }
}
