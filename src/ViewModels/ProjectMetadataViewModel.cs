/*
 * Wraps a project's metadata and its transmitter metadata for display in a list. Name reads and
 * writes go to the project metadata, while the image name and transmitter name come from the
 * transmitter metadata.
 */
using MineTra.Transmitters;
using MineTra.Utilities;
using Xamarin.Forms;

namespace MineTra.ViewModels
{
    /* Metadata to show on the list */
    public class ProjectMetadataViewModel : NotifyPropertyChangedViewModelBase
    {
        public ProjectMetadataViewModel(ProjectMetadata projectMetadata, TransmitterMetadata transmitterMetadata)
        {
            m_TransmitterMetadata = transmitterMetadata;

            ProjectMetadata = projectMetadata;
            ImageName = transmitterMetadata.Image;
        }

        public string ImageName { get; set; }

        public string Name
        {
            get => ProjectMetadata.Name;
            // The write goes straight to the wrapped object and raises no change notification.
            set => ProjectMetadata.Name = value;
        }

        public string TransmitterName => m_TransmitterMetadata.Name;

        internal ProjectMetadata ProjectMetadata { get; set; }

        public ImageSource ImageSource { get; set; }

        private readonly TransmitterMetadata m_TransmitterMetadata;
    }
}
