using System;
using Prism;
using Prism.DryIoc;
using Prism.Ioc;
using Prepare_v2.ViewModels;
using Prepare_v2.Services;
using Prepare_v2.Views;
using Newtonsoft.Json;
using Xamarin.Forms;
using Prepare_v2.Helpers;
using Prepare_v2.Interfaces;
using Prepare_v2.Dialogs;

namespace Prepare_v2
{
	public partial class App : PrismApplication {

		/// <summary>
		/// The demo server: the KDS server stand-in that the README starts on this machine.
		/// </summary>
		public const string DemoUrl = "localhost";
		public const string DemoPort = "5080";

		/// <summary>
		/// The parameterless constructor passes a null platform initializer, so no
		/// platform-specific registrations are added.
		/// </summary>
		public App() : this(null) { }
		public App(IPlatformInitializer initializer) : base(initializer) { }

		/// <summary>
		/// Prism runs this once after the container is ready; the resource dictionary must be
		/// loaded before any navigation, since pages use the card templates and
		/// intToBool converter.
		/// This method is async void, so nothing awaits it. An exception after the await is not
		/// passed back to the caller.
		/// </summary>
		protected override async void OnInitialized()
		{
			// Load resources before navigating, because the pages and the row template look up
			// styles and colors such as "LabelTextColor" by key. Those lookups fail if the
			// resources are not loaded yet.
			InitializeComponent();
			await NavigationService.NavigateAsync("NavigationPage/MainView");
		}

		protected override void RegisterTypes(IContainerRegistry containerRegistry)
		{
			// Register Views for navigation
			containerRegistry.RegisterForNavigation<NavigationPage>();
			containerRegistry.RegisterForNavigation<MainView, MainViewModel>();
			containerRegistry.RegisterDialog<SettingsDialog, SettingsDialogViewModel>();
			containerRegistry.RegisterDialog<OrderItemsDialog, OrderItemsDialogViewModel>();

			// Register Services
			containerRegistry.RegisterSingleton<IGenericRepository, GenericRepository>();
			containerRegistry.RegisterSingleton<IService, Service>();
			containerRegistry.RegisterSingleton<CacheData>();
		}
	}
}
