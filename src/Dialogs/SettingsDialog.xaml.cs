/*
 * Settings dialog built as a Frame, with its layout loaded from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Prepare_v2.Dialogs
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SettingsDialog : Frame
	{
        public SettingsDialog()
        {
            // Loads the XAML content; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
