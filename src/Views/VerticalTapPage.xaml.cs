/*
 * A Grid whose content is built from its compiled XAML when constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Prepare_v2.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VerticalTapPage : Grid
    {
        public VerticalTapPage()
        {
            // Creates the XAML-declared children; without this call they are never created.
            InitializeComponent();

        }
	}
}
