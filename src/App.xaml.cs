using System;
using Essential;
using Prism.DryIoc;
using Prism.Ioc;
using Prepare_v2.ViewModels;
using Prepare_v2.Services;
using Prepare_v2.Views;
using Newtonsoft.Json;
using Polly;
using Prepare_v2.Controllers;
using Plugin.Connectivity;
using Xamarin.Forms;
using Essential.Settings;
using Prepare_v2.Extensions;
using Prepare_v2.Models;
using Prepare_v2.ViewModels.Base;
using Prepare_v2.Views.Manage;
using Prepare_v2.Views.Orders;

namespace Prepare_v2
{
	public partial class App : PrismApplication {

		public App() : this(null) { }
		public App(IPlatformInitializer initializer) : base(initializer) { }

		/// <summary>
		/// Prism runs this once after the container is ready; the resource dictionary must be
		/// loaded before any navigation, since pages use the OrderTicketItems template and
		/// intToBool converter.
		/// </summary>
		protected override async void OnInitialized()
		{
			InitializeComponent();
			InitNavigation();
		}

		private async void InitNavigation()
		{
			try
			{
				NavigationParameters PAR = new NavigationParameters();
				if (SettingsService.LoginObject == null)
				{
					PAR.Add("NavigationMode", "New");
					await NavigationService.NavigateAsync("/LogInPage", PAR);
				}
				else
				{
					Barrel.ApplicationId = Client.Config.BarrelId;
					Barrel.IsolationId = Client.AppName;

					// Without a reachable host the server date is never checked and navigation
					// goes inside a NavigationPage.
					if (await CrossConnectivity.Current.IsRemoteReachable("google.com"))
					{
						var DateResult = await this.TryExecuteAsync(PolicyFactory.GetAsyncRetryPolicy<ApiHttpException>(), () => Client.GetServerDateTime());
						// After the retry policy gives up, only an alert is shown and no page is
						// navigated to.
						if (!DateResult.IsSuccess)
							await DialogService.DisplayAlertAsync("", AppResources.ERROR_CONNECTION, AppResources.OK);
						else
						{
							// A server date earlier than the device's local date sends the login
							// page "Reset" instead of "New"; equal or later dates keep "New".
							if (DateResult.Result.date.Date < DateTime.Now.Date)
							{
								PAR.Add("NavigationMode", "Reset");
								await NavigationService.NavigateAsync("/LogInPage", PAR);
							}
							else
							{
								PAR.Add("NavigationMode", "New");
								await NavigationService.NavigateAsync("/LogInPage", PAR);
							}
						}
					}
					else
					{
						PAR.Add("NavigationMode", "New");
						await NavigationService.NavigateAsync("/NavigationPage/LogInPage", PAR);
					}
				}
			}
			catch (Exception ex)
			{
				await DialogService.DisplayAlertAsync("", ex.Message, "OK");
			}
		}

		protected override void RegisterTypes(IContainerRegistry containerRegistry)
		{
		}
	}
}
