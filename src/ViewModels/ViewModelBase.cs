/*
 * Base for page view models. It keeps Prism's navigation service for subclasses, offers Title and
 * IsBusy properties that notify bindings, and has empty navigation callbacks that subclasses may
 * override.
 */
using Prism.Mvvm;
using Prism.Navigation;

namespace Prepare_v2.ViewModels
{
    public class ViewModelBase : BindableBase, INavigationAware
    {
        string _title;
        bool _isBusy;

        protected INavigationService NavigationService { get; private set; }

        public string Title { get => _title; set => SetProperty(ref _title, value); }

        public bool IsBusy { get => _isBusy; set => SetProperty(ref _isBusy, value); }

        public ViewModelBase(INavigationService navigationService)
        {
            NavigationService = navigationService;
        }

        public virtual void OnNavigatedFrom(INavigationParameters parameters) { }

        public virtual void OnNavigatedTo(INavigationParameters parameters) { }
    }
}
