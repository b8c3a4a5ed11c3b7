// Stand-in for Prism (Prism.Forms + Prism.DryIoc): BindableBase, ViewModelLocator and DelegateCommand.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Prism.Ioc;
using Xamarin.Forms;

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null) => OnPropertyChanged(new PropertyChangedEventArgs(propertyName));

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args) => PropertyChanged?.Invoke(this, args);
    }

    public static class ViewModelLocator
    {
        public static readonly BindableProperty AutowireViewModelProperty = BindableProperty.CreateAttached("AutowireViewModel", typeof(bool), typeof(ViewModelLocator), false,
            propertyChanged: (view, oldValue, newValue) =>
            {
                if ((bool)newValue)
                {
                    Autowire(view);
                }
            });

        public static bool GetAutowireViewModel(BindableObject view) => (bool)view.GetValue(AutowireViewModelProperty);

        public static void SetAutowireViewModel(BindableObject view, bool value) => view.SetValue(AutowireViewModelProperty, value);

        internal static void Autowire(BindableObject view)
        {
            var container = PrismContainer.Current;
            // Only view types registered with a view model get one; any other view keeps a null
            // binding context, whereas Prism falls back to a naming convention.
            if (container != null && container.ViewModels.TryGetValue(view.GetType(), out var viewModel))
            {
                view.BindingContext = container.Resolve(viewModel);
            }
        }
    }
}

namespace Prism.Commands
{
    public abstract class DelegateCommandBase : ICommand
    {
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Raises the event on the calling thread; Prism posts it through the synchronization
        /// context captured when the command was made.
        /// </summary>
        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        bool ICommand.CanExecute(object parameter) => CanExecuteCore(parameter);

        void ICommand.Execute(object parameter) => ExecuteCore(parameter);

        protected abstract bool CanExecuteCore(object parameter);

        protected abstract void ExecuteCore(object parameter);
    }

    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod = null)
        {
            // A null execute delegate is accepted and fails only when the command runs; Prism's
            // constructor throws ArgumentNullException.
            _execute = executeMethod;
            _canExecute = canExecuteMethod;
        }

        public void Execute() => _execute();

        public bool CanExecute() => _canExecute?.Invoke() ?? true;

        protected override bool CanExecuteCore(object parameter) => CanExecute();

        protected override void ExecuteCore(object parameter) => Execute();
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod = null)
        {
            _execute = executeMethod;
            _canExecute = canExecuteMethod;
        }

        public void Execute(T parameter) => _execute(parameter);

        public bool CanExecute(T parameter) => _canExecute?.Invoke(parameter) ?? true;

        protected override bool CanExecuteCore(object parameter) => CanExecute((T)parameter);

        protected override void ExecuteCore(object parameter) => Execute((T)parameter);
    }
}
