using Prepare_v2.Views;
using Prism;
using Prism.DryIoc;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Prepare_v2
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : PrismApplication
    {

    }
}
