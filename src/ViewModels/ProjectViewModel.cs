/*
 * Pairs a project name with its transmitter view model and combines their dirty state, so the
 * project counts as changed when either part is.
 */
using MineTra.Transmitters;
using MineTra.Utilities;

namespace MineTra.ViewModels
{
    public class ProjectViewModel : ViewModelBase
    {
        public ProjectViewModel(TransmitterViewModel transmitterViewModel) {
            TransmitterViewModel = transmitterViewModel;
            // The setter also resets the transmitter's flag, so a new project reports no changes.
            IsDirty = false;
        }

        public ProjectViewModel(TransmitterViewModel transmitterViewModel, string projectName) : this(transmitterViewModel) {
            Name = projectName;
        }

        public string Name { get; set; }

        public TransmitterViewModel TransmitterViewModel { get; set; }

        public override bool IsDirty {
            get {
                // The transmitter's flag is checked only when the project's own flag is clear; a
                // null transmitter counts as clean.
                if (base.IsDirty) return base.IsDirty;
                return TransmitterViewModel != null ? TransmitterViewModel.IsDirty : false;
            }
            set {
                base.IsDirty = value;
                if (TransmitterViewModel != null)
                    TransmitterViewModel.IsDirty = value;
            }
        }
    }
}
