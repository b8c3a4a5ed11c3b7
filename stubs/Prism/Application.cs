// Stand-in for Prism (Prism.Forms + Prism.DryIoc): PrismApplication and IPlatformInitializer.
using Prism.Ioc;
using Prism.Navigation;
using Prism.Services;
using Prism.Services.Dialogs;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.DryIoc")]
[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.Mvvm")]
[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.Services.Dialogs")]

namespace Prism
{
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }
}

namespace Prism.DryIoc
{
    public abstract class PrismApplication : Application
    {
        protected PrismApplication(IPlatformInitializer initializer = null)
        {
            var container = PrismContainer.Current = new PrismContainer();
            // Registers only these three services, with one navigation service shared by every
            // resolver; Prism registers more and gives each page its own navigation service.
            container.RegisterInstance<INavigationService>(NavigationService = new NavigationService());
            container.RegisterInstance<IDialogService>(new DialogService());
            container.RegisterInstance<IPageDialogService>(new PageDialogService());
            initializer?.RegisterTypes(container);
            RegisterTypes(container);
            OnInitialized();
        }

        protected INavigationService NavigationService { get; }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();
    }
}
