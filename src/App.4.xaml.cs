using Prism.DryIoc;
using Prepare_v2.Services;
using Prepare_v2.ViewModels;
using Prepare_v2.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Prepare_v2
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : PrismApplication
    {
        public App (Prism.IPlatformInitializer initializer) : base(initializer) { }

        /// <summary>
        /// async void is required to match the base override, so an exception thrown by the
        /// navigation is not returned to any caller and can end the app.
        /// </summary>
        protected override async void OnInitialized()
        {
            // Must run before navigating, since the pages' templates look up the intToBool
            // converter and OrderTicketWaitingRow from the resources this loads.
            InitializeComponent();

            /* Navigate to Login Page */
            await NavigationService.NavigateAsync($"{Constants.MainPageRoute}/NavigationPage/{Constants.LoginPageRoute}");
        }

        protected override void RegisterTypes(Prism.Ioc.IContainerRegistry containerRegistry)
        {
            /* Core */
            containerRegistry.Register<INavigationService, NavigationService>();
            // Register creates a new instance on each resolve, so these services keep no shared
            // state between view models.
            containerRegistry.Register<ILoggingService, LoggingService>();
            containerRegistry.Register<ISettingsService, SettingsService>();
            containerRegistry.Register<IApplicationService, ApplicationService>();

            /* ViewModels */
            containerRegistry.RegisterForNavigation<LoginPage, LoginPageViewModel>();
            containerRegistry.RegisterForNavigation<MainPage, MainPageViewModel>();
            containerRegistry.RegisterForNavigation<HomePage, HomePageViewModel>();
            containerRegistry.RegisterForNavigation<ConnectToPLPage, ConnectToPLPageViewModel>();
            containerRegistry.RegisterForNavigation<OrderTicketsPage, OrderTicketsPageViewModel>();
            containerRegistry.RegisterForNavigation<OrderTicketsDetailsPage, OrderTicketsDetailsPageViewModel>();
            containerRegistry.RegisterForNavigation<KitchenMonitoring, KitchenMonitoringViewModel>();
            containerRegistry.RegisterForNavigation<OrderTicketItemsDetailsPage, OrderTicketItemsDetailsPageViewModel>();
            containerRegistry.RegisterForNavigation<KmSettingsPage, KmSettingsPageViewModel>();
            // Each page is paired with its view model here, and a page must be registered before
            // NavigateAsync can reach its route name.
            containerRegistry.RegisterForNavigation<TestingView, TestingViewModel>();


        }
    }
}
