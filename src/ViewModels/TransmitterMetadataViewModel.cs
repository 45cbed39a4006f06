/*
 * Wraps a TransmitterMetadata record for binding: Name reads through to the record on each access,
 * ImageName is copied once at construction, and ImageSource starts unset for callers to assign.
 */
using MineTra.Transmitters;
using Xamarin.Forms;

namespace MineTra.ViewModels
{
    public class TransmitterMetadataViewModel : NotifyPropertyChangedViewModelBase
    {
        public TransmitterMetadataViewModel(TransmitterMetadata transmitterMetadata)
        {
            TransmitterMetadata = transmitterMetadata;
            ImageName = transmitterMetadata.Image;
        }

        public string ImageName { get; set; }

        public ImageSource ImageSource { get; set; }

        public string Name => TransmitterMetadata.Name;

        public TransmitterMetadata TransmitterMetadata { get; private set; }
    }
}
