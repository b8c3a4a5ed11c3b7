// Stand-in for Prism (Prism.Forms + Prism.DryIoc): dialogs, shown over the current page's content.
using System;
using Prism.Common;
using Prism.Ioc;
using Prism.Mvvm;
using Xamarin.Forms;

namespace Prism.Services.Dialogs
{
    public interface IDialogParameters : IParameters
    {
    }

    public class DialogParameters : ParametersBase, IDialogParameters
    {
    }

    public interface IDialogResult
    {
        IDialogParameters Parameters { get; }
        Exception Exception { get; }
    }

    public interface IDialogAware
    {
        event Action<IDialogParameters> RequestClose;
        bool CanCloseDialog();
        void OnDialogClosed();
        void OnDialogOpened(IDialogParameters parameters);
    }

    public interface IDialogService
    {
        void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback);
    }

    public static class DialogLayout
    {
        /// <summary>
        /// This stub's ShowDialog never reads this property, so it has no effect here; Prism sizes
        /// the dialog from it relative to the page.
        /// </summary>
        public static readonly BindableProperty RelativeHeightRequestProperty = BindableProperty.CreateAttached("RelativeHeightRequest", typeof(double?), typeof(DialogLayout), null);

        public static double? GetRelativeHeightRequest(BindableObject view) => (double?)view.GetValue(RelativeHeightRequestProperty);

        public static void SetRelativeHeightRequest(BindableObject view, double? value) => view.SetValue(RelativeHeightRequestProperty, value);
    }

    internal sealed class DialogService : IDialogService
    {
        private sealed class DialogResult : IDialogResult
        {
            public IDialogParameters Parameters { get; set; }
            public Exception Exception { get; set; }
        }

        public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback)
        {
            var view = (View)PrismContainer.Current.Resolve(PrismContainer.Current.Dialogs[name]);
            if (view.BindingContext == null)
            {
                ViewModelLocator.Autowire(view);
            }
            var dialog = (IDialogAware)view.BindingContext;
            dialog.OnDialogOpened(parameters);

            var page = (ContentPage)PageDialogService.CurrentPage();
            var content = page.Content;
            var layer = new Grid();
            page.Content = layer;
            layer.Children.Add(content);
            // The dialog is laid over the page content with no mask behind it, so the page beneath
            // stays visible and can still be touched; Prism puts a mask between them by default.
            layer.Children.Add(view);

            Action<IDialogParameters> close = null;
            close = result =>
            {
                if (!dialog.CanCloseDialog())
                {
                    return;
                }
                dialog.RequestClose -= close;
                layer.Children.Clear();
                page.Content = content;
                dialog.OnDialogClosed();
                callback?.Invoke(new DialogResult { Parameters = result ?? new DialogParameters() });
            };
            dialog.RequestClose += close;
        }
    }
}
