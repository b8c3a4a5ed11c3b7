/*
 * Runs the main page and reacts to network and size changes. Once the page appears, each
 * connectivity change either hides the connection banner (ConStack and LabelConnection) or shows
 * it in red with a disconnected message. Each size change that alters the width or height sets the
 * view model's TemplateOrientation from the page's shape.
 */
using Prepare_v2.ViewModels;
using System.ComponentModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Prepare_v2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainView : ContentPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Last allocated size. Both start at 0, so the first real allocation always passes the
        /// change check.
        /// </summary>
        double width = 0, height = 0;

        public MainView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The handler is attached each time the page appears, so banner updates start only
            // after the first appearance.
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
        }

        void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // Only full Internet access counts as connected. Every other NetworkAccess value,
            // including constrained or local access, shows the red banner.
            if (e.NetworkAccess == NetworkAccess.Internet)
            {
                ConStack.FadeTo(0, 250).ContinueWith((result) =>
                {
                    return;
                });
                LabelConnection.BackgroundColor = Color.Green;

                LabelConnection.TextColor = Color.Black;
                LabelConnection.Text = "Συνδεθήκατε στο Internet";

                LabelConnection.FadeTo(0, 250).ContinueWith((result) =>
                {
                    return;
                });

                ConStack.IsVisible = false;
                LabelConnection.IsVisible = false;
            }
            else
            {

                LabelConnection.IsVisible = true;

                ConStack.IsVisible = true;
                                                                
                ConStack.FadeTo(1, 250).ContinueWith((result) =>
                {
                    return;
                });

                LabelConnection.BackgroundColor = Color.Red;

                LabelConnection.TextColor = Color.Black;
                LabelConnection.Text = "Αποσυνδεθήκατε από το Internet";

                LabelConnection.FadeTo(1, 250).ContinueWith((result) =>
                {
                    return;
                });

            }
        }




        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (width != this.width || height != this.height)
            {
                this.width = width;
                this.height = height;

                // A page wider than tall gives 2 (for example 800 by 480), and an equal or taller
                // one gives 1. BindingContext must be a MainViewModel or the cast throws.
                if (width > height)
                {
                    ((MainViewModel)BindingContext).TemplateOrientation = 2;
                }
                else
                {
                    ((MainViewModel)BindingContext).TemplateOrientation = 1;
                }

            }
        }

    }
}
