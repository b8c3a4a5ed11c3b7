/*
 * Code-behind of a frame whose content comes from its compiled XAML through InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Prepare_v2.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderItemsDialog : Frame
    {
        public OrderItemsDialog()
        {
            InitializeComponent();
        }
    }
}
