/*
 * Project storage contract. It keeps metadata for the projects in an observable list and tracks
 * the current project. It loads, saves, renames, duplicates or deletes projects by name, and
 * reports success as a bool.
 */
using MineTra.ViewModels;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace MineTra.Services
{
    public interface IProjectService
    {
        ObservableCollection<ProjectMetadataViewModel> Projects { get; }
        ProjectViewModel CurrentProject { get; set; }
        Task LoadProjectsMetadataAsync();
        Task<bool> DeleteAsync(string projectName, bool silent);
        Task<ProjectViewModel> LoadAsync(string projectName);
        Task<bool> RenameAsync(string projectName);
        Task<bool> SaveAsync(ProjectViewModel project);
        Task<bool> Duplicate(string projectName);
    }
}
