// The app's composition: the parts of this assembly, PCLStorage's file system and
// the navigation context. At start it loads the transmitter catalogue and then creates the export service once.
using System.Composition.Hosting;
using MineTra.Services;
using MineTra.Utilities;
using Okra.MEF;
using PCLStorage;

namespace MineTra
{
    public class AppBootstrapper : OkraBootstrapper
    {
        protected override void ConfigureContainer(ContainerConfiguration configuration)
        {
            // ProjectService imports IFileSystem, which no part exports.
            configuration.WithExport<IFileSystem>(FileSystem.Current);
        }

        protected override async void OnActivated()
        {
            await Container.GetExport<ITransmitterService>().LoadAsync();
            // The export service imports a .tcf file handed over before start (ExportService.ExternalFileContent)
            // when it is created, which needs the catalogue.
            await ThreadHelper.RunOnUIThreadAsync(() => Container.GetExport<IExportService>());
        }
    }
}
