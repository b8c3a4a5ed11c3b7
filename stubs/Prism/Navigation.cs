// Stand-in for Prism (Prism.Forms + Prism.DryIoc): parameters, absolute navigation and page alerts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Common;
using Prism.Ioc;
using Prism.Mvvm;
using Xamarin.Forms;

namespace Prism.Common
{
    public interface IParameters : IEnumerable<KeyValuePair<string, object>>
    {
        void Add(string key, object value);
        T GetValue<T>(string key);
        bool TryGetValue<T>(string key, out T value);
    }

    public abstract class ParametersBase : IParameters
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public object this[string key] => _values.TryGetValue(key, out var value) ? value : null;

        public void Add(string key, object value) => _values[key] = value;

        public T GetValue<T>(string key) => TryGetValue(key, out T value) ? value : default;

        public bool TryGetValue<T>(string key, out T value)
        {
            // A stored value of another type counts as missing here; Prism tries to convert it to
            // T.
            var found = _values.TryGetValue(key, out var item) && item is T;
            value = found ? (T)item : default;
            return found;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Prism.Navigation
{
    public interface INavigationParameters : IParameters
    {
    }

    public class NavigationParameters : ParametersBase, INavigationParameters
    {
    }

    public interface INavigationAware
    {
        void OnNavigatedTo(INavigationParameters parameters);
        void OnNavigatedFrom(INavigationParameters parameters);
    }

    public interface INavigationService
    {
        Task NavigateAsync(string name);
        Task NavigateAsync(string name, INavigationParameters parameters);
    }

    internal sealed class NavigationService : INavigationService
    {
        public Task NavigateAsync(string name) => NavigateAsync(name, new NavigationParameters());

        public async Task NavigateAsync(string name, INavigationParameters parameters)
        {
            Page root = null, page = null;
            NavigationPage navigation = null;
            Type wrapper = null;
            foreach (var segment in name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // An unregistered segment throws KeyNotFoundException out of this call; Prism
                // reports the failure in the returned navigation result instead.
                var type = PrismContainer.Current.Pages[segment];
                if (typeof(NavigationPage).IsAssignableFrom(type))
                {
                    wrapper = type;
                    continue;
                }
                page = (Page)PrismContainer.Current.Resolve(type);
                if (page.BindingContext == null)
                {
                    ViewModelLocator.Autowire(page);
                }
                if (wrapper != null)
                {
                    navigation = (NavigationPage)Activator.CreateInstance(wrapper, page);
                    root = root ?? navigation;
                    wrapper = null;
                }
                else if (navigation != null)
                {
                    await navigation.PushAsync(page, false);
                }
                root = root ?? page;
            }
            // Every name is handled as absolute: the built chain always replaces MainPage even
            // without a leading slash, where Prism would push relative to the current page, and
            // OnNavigatedFrom is never called on the page left.
            Application.Current.MainPage = root;
            (page?.BindingContext as INavigationAware)?.OnNavigatedTo(parameters);
            (page as INavigationAware)?.OnNavigatedTo(parameters);
        }
    }
}

namespace Prism.Services
{
    public interface IPageDialogService
    {
        Task DisplayAlertAsync(string title, string message, string cancelButton);
        Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton);
    }

    internal sealed class PageDialogService : IPageDialogService
    {
        public Task DisplayAlertAsync(string title, string message, string cancelButton) => DisplayAlertAsync(title, message, null, cancelButton);

        public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton)
        {
            var result = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    result.SetResult(await CurrentPage().DisplayAlert(title, message, acceptButton, cancelButton));
                }
                catch (Exception e)
                {
                    result.SetException(e);
                }
            });
            return result.Task;
        }

        internal static Page CurrentPage()
        {
            var page = Application.Current.MainPage;
            while (page is NavigationPage navigation)
            {
                page = navigation.CurrentPage;
            }
            return page;
        }
    }
}
