// Stand-in for Okra.MEF's bootstrapper base (Okra framework): composes the app's parts with System.Composition, gives
// them the navigation context and shows the "Home" page at start.
using System.Composition.Hosting;
using Okra.Navigation;

namespace Okra.MEF
{
    public abstract class OkraBootstrapper
    {
        public NavigationManager NavigationManager { get; } = new NavigationManager();

        protected CompositionHost Container { get; private set; }

        // Composes the parts of the derived bootstrapper's assembly; pages are created only from Activate on.
        public void Initialize()
        {
            var configuration = new ContainerConfiguration()
                .WithAssembly(GetType().Assembly)
                .WithExport<INavigationContext>(NavigationManager);
            ConfigureContainer(configuration);
            Container = configuration.CreateContainer();
            NavigationManager.Container = Container;
        }

        // Shows "Home" the first time; later calls (the app started again) keep the pages.
        public void Activate()
        {
            if (NavigationManager.NavigationStack.Count > 0)
                return;
            NavigationManager.NavigateTo("Home");
            OnActivated();
        }

        protected virtual void ConfigureContainer(ContainerConfiguration configuration)
        {
        }

        protected virtual void OnActivated()
        {
        }
    }
}
