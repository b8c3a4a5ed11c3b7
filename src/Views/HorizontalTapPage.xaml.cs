/*
 * Code-behind for a Grid view whose content comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Prepare_v2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HorizontalTapPage : Grid
	{
		public HorizontalTapPage ()
		{
			// Must run first so XAML-named children exist.
			InitializeComponent();
        }
    }
}
