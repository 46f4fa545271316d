// Stand-in for the product's WPF framework (PriraTor.UI.Wpf.Framework): observable view models, commands,
// and the base of a presenter that drives a window through its view model.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace PriraTor.UI.Wpf.Framework
{
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged([CallerMemberName] string property_name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property_name));
        }

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string property_name = null) where T : class
        {
            if (ReferenceEquals(field, value) || Equals(field, value))
            {
                return false;
            }

            field = value;
            NotifyPropertyChanged(property_name);
            return true;
        }

        protected bool SetValueProperty<T>(ref T field, T value, [CallerMemberName] string property_name = null) where T : struct
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            NotifyPropertyChanged(property_name);
            return true;
        }
    }

    public interface IDelegateCommand : ICommand
    {
        void RaiseCanExecuteChanged();
    }

    public class DelegateCommand : IDelegateCommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public DelegateCommand(Action execute, Func<bool> can_execute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = can_execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _canExecute?.Invoke() ?? true;

        public virtual void Execute(object parameter) => _execute();

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public class AsyncDelegateCommand : DelegateCommand
    {
        private readonly Func<Task> _executeAsync;

        public AsyncDelegateCommand(Func<Task> execute_async, Func<bool> can_execute = null)
            : base(() => { }, can_execute)
        {
            _executeAsync = execute_async ?? throw new ArgumentNullException(nameof(execute_async));
        }

        public override async void Execute(object parameter) => await _executeAsync();
    }

    /// <summary>
    /// Drives a window through its view model: the window's data context is the view model, and each registered
    /// command's can-execute is re-evaluated when one of the view model properties it was registered with changes.
    /// </summary>
    public abstract class PresenterWindowBase<TViewModel> where TViewModel : ObservableObject
    {
        private readonly List<(IDelegateCommand Command, string[] PropertyNames)> _commands = new List<(IDelegateCommand, string[])>();

        public TViewModel ViewModel { get; protected set; }

        public Window View { get; private set; }

        public void AttachView(Window view)
        {
            View = view ?? throw new ArgumentNullException(nameof(view));
            View.DataContext = ViewModel;
        }

        protected TCommand Register<TCommand>(TCommand command, params string[] property_names) where TCommand : IDelegateCommand
        {
            _commands.Add((command, property_names));
            return command;
        }

        protected void AttachViewModelEvents()
        {
            ViewModel.PropertyChanged += (sender, e) =>
            {
                foreach (var (command, property_names) in _commands.Where(c => c.PropertyNames.Contains(e.PropertyName)))
                {
                    command.RaiseCanExecuteChanged();
                }
            };
        }
    }
}
