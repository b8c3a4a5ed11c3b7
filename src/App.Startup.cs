using System;
using Prism;
using Prism.DryIoc;
using Prepare_v2.Services;
using Prepare_v2.ViewModels;
using Prepare_v2.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prepare_v2.Dialogs;
using Prepare_v2.Helpers;
using Prepare_v2.Interfaces;

namespace Prepare_v2
{
    public partial class App : PrismApplication
    {
        public App(IPlatformInitializer initializer) : base(initializer)
        { }

        #region ---- Methods ----
        /// <summary>
        /// Prism runs this once after the container is ready; the resource dictionary must be
        /// loaded before any navigation, since pages use the OrderTicketItems template and
        /// intToBool converter.
        /// This method is async void, so nothing awaits it. An exception after the await is not
        /// passed back to the caller.
        /// </summary>
        protected override async void OnInitialized()
        {
            // InitializeComponent must run before navigation, so that the XAML resources used
            // by the pages and templates already exist.
            // Must run before navigating, since the pages' templates look up the intToBool
            // converter and OrderTicketWaitingRow from the resources this loads.
            InitializeComponent();
            InitNavigation();
        }

        private async void InitNavigation()
        {
            try
            {
                // Any navigation failure is swallowed here, so the app can start without showing a
                // page and without giving any sign of the error.
                await NavigationService.NavigateAsync("NavigationPage/MainView");
            }
            catch (Exception ex)
            {
            }
        }

        protected override void RegisterTypes(Prism.Ioc.IContainerRegistry containerRegistry)
        {
            //Navigation
            // Register Views for navigation
            // Each page is paired with its view model here, and a page must be registered before
            // NavigateAsync can reach its route name.
            containerRegistry.RegisterForNavigation<NavigationPage>();
            /* ViewModels */
            containerRegistry.RegisterForNavigation<MainView, MainViewModel>();
            containerRegistry.RegisterDialog<SettingsDialog, SettingsDialogViewModel>();
            containerRegistry.RegisterDialog<OrderItemsDialog, OrderItemsDialogViewModel>();

            /* Core */
            //Services
            // Register Services
            containerRegistry.RegisterSingleton<IGenericRepository, GenericRepository>();
            containerRegistry.RegisterSingleton<IService, Service>();
            // The database object is registered as a singleton, so every consumer shares one
            // instance.
            containerRegistry.RegisterSingleton<CacheData>();
        }
        #endregion
    }
}
