using System;
using Prism;
using Prism.DryIoc;
using Prism.Ioc;
using Prepare_v2.ViewModels;
using Prepare_v2.Services;
using Prepare_v2.Views;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Prepare_v2
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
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
	}
}
