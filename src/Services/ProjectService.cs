using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using PCLStorage;
using MineTra.Data;
using MineTra.Services;
using MineTra.Transmitters;
using MineTra.Utilities;
using MineTra.ViewModels;
using System.Collections.ObjectModel;
using System.Composition;

namespace MineTra.Services
{
    /// <inheritdoc/>
    [Shared]
    [Export(typeof(IProjectService))]
    public class ProjectService : NotifyPropertyChangedViewModelBase, IProjectService
    {
        #region Private Member Variables

        /// <summary>
        /// Storage, dialogs and the transmitter catalogue are injected once through the importing
        /// constructor and never replaced.
        /// </summary>
        private readonly IFileSystem m_FileSystem;
        private readonly ITransmitterService m_TransmitterService;
        private readonly IDialogService m_DialogService;
        private readonly TransmitterFactory m_TransmitterFactory;
        private ObservableCollection<ProjectMetadataViewModel> m_Projects;

        #endregion

        #region IProjectService Implementation

        /// <inheritdoc/>
        public ProjectViewModel CurrentProject { get; set; }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectService"/> class.
        /// </summary>
        /// <param name="dialogService">The dialog service.</param>
        /// <param name="transmitterService">The transmitter service.</param>
        /// <param name="transmitterFactory">The transmitter factory.</param>
        /// <param name="fileSystem">The file system.</param>
        [ImportingConstructor]
        public ProjectService(IDialogService dialogService, ITransmitterService transmitterService, TransmitterFactory transmitterFactory, IFileSystem fileSystem)
        {
            m_TransmitterService = transmitterService;
            m_FileSystem = fileSystem;
            m_TransmitterFactory = transmitterFactory;
            m_DialogService = dialogService;
            m_Projects = new ObservableCollection<ProjectMetadataViewModel>();
        }

        /// <summary>
        /// Gets the storage location.
        /// </summary>
        /// <value>
        /// The storage location.
        /// </value>
        private IFolder StorageLocation
        {
            get
            {
                // Roaming storage will not always be guaranteed.
                if (this.m_FileSystem.RoamingStorage != null)
                {
                    return this.m_FileSystem.RoamingStorage;
                }

                return this.m_FileSystem.LocalStorage;
            }
        }

        /// <inheritdoc/>
        public ObservableCollection<ProjectMetadataViewModel> Projects
        {
            get => m_Projects;
            private set => SetProperty(ref m_Projects, value);
        }


        /// <inheritdoc/>
        public async Task LoadProjectsMetadataAsync()
        {
            // The bound list is cleared first so the UI shows no stale entries while files are
            // read; the filled collection then replaces it in one property change.
            Projects.Clear();

            var projects = new ObservableCollection<ProjectMetadataViewModel>();
            var files = await StorageLocation.GetFilesAsync();

            foreach (var file in files)
            {
                // Only metadata files are scanned; a configuration whose metadata is missing or
                // unreadable never appears in the list.
                if (System.IO.Path.GetExtension(file.Name) != Constants.MetaFileExtension)
                {
                    continue;
                }

                var metadata = await LoadMetadata(System.IO.Path.GetFileNameWithoutExtension(file.Name));

                // Metadata that fails to parse or lacks required ids comes back null and is
                // skipped rather than stopping the whole load.
                if(metadata != null)
                {
                    projects.Add(metadata);
                }
            }

            Projects = projects;
        }

        /// <inheritdoc/>
        public async Task<bool> RenameAsync(string projectName)
        {
            // Assumes the name is in the list; with no match, project is null and the next line
            // throws.
            var project = Projects
                .Where(x=>x.Name == projectName)
                .FirstOrDefault();

            // A rename is a copy followed by a silent delete of the old name; if the copy is
            // cancelled or fails, the old files stay and the result is false.
            if(await CopyProject(project.Name, true))
            {
                return await DeleteAsync(project.Name , true);
            }

            return await Task.FromResult(false);
        }


        /// <summary>
        /// Gets the name of the new project (confirming the project name is unique).
        /// </summary>
        /// <param name="originalProjectName">Name of the original project.</param>
        private async Task<string> GetNewProjectNameAsync(string originalProjectName)
        {
            // Tries the plain name first, then appends an index, e.g. "Pump" becomes "Pump(1)",
            // then "Pump(2)", until no project file with that name exists.
            var newProjectName = originalProjectName;

            var index = 1;
            while (true)
            {
                //Check Project name is unique
                var fileNameWithExt = newProjectName + Constants.ProjectFileExtension;
                // Uniqueness is checked against the project file only, not the metadata file.
                if (await StorageLocation.CheckExistsAsync(fileNameWithExt) == ExistenceCheckResult.NotFound)
                {
                    break;
                }

                //Name already exists - update and check again
                newProjectName = $"{originalProjectName}({index})";
                ++index;
            }

            return newProjectName;
        }



        /// <summary>
        /// Copies the project.
        /// </summary>
        /// <param name="projectName">Name of the project.</param>
        /// <param name="isRename">set to true to do rename operation</param>
        /// <returns></returns>
        private async Task<bool> CopyProject(string projectName, bool isRename)
        {
            var storageFolder = this.StorageLocation;

            // For a rename, the prompt starts empty; for a duplicate, it starts with a free name.
            var fileName = string.Empty;
            if(!isRename)
            {
                fileName = await GetNewProjectNameAsync(projectName);
            }

            var title = isRename ? "Rename configuration" : "Duplicate configuration";

            var result = await m_DialogService.PromptAsync("Enter new configuration name", title, "OK", "Cancel", fileName);
            if (!result.Ok)
            {
                return false;
            }

            // Blank input keeps the suggested name, so a duplicate can be confirmed without
            // typing; a rename with blank input has no name and stops below.
            if (!string.IsNullOrWhiteSpace(result.Text))
            {
                fileName = result.Text;
            }

            if (string.IsNullOrWhiteSpace(fileName))
            {
                return false;
            }

            // Renaming to the same name changes nothing; going on, the rename's delete of the old
            // name would remove the configuration.
            if (isRename && fileName == projectName)
            {
                return false;
            }

            // An existing target is overwritten only after the user agrees.
            if (await storageFolder.CheckExistsAsync(fileName + Constants.ProjectFileExtension) == ExistenceCheckResult.FileExists)
            {
                var confirm = await m_DialogService.ConfirmAsync("Configuration name already exists, overwrite?", "Warning", "Yes", "No");
                if (!confirm)
                {
                    return false;
                }
            }

            //Load project - save with new name
            var project = await LoadAsync(projectName);
            if (project == null)
            {
                return false;
            }

            // Setting the name before saving makes SaveAsync write under the new name and skip its
            // own name prompt.
            project.Name = fileName;

            return await SaveAsync(project);
        }

        /// <inheritdoc/>
        public async Task<bool> Duplicate(string projectName)
        {
            return await CopyProject(projectName, false);
        }


        /// <inheritdoc/>
        public async Task<bool> DeleteAsync(string projectName, bool silent)
        {
            // Silent mode is used by rename and by failed loads, where asking the user would make
            // no sense.
            if (!silent)
            {
                var confirm = await m_DialogService.ConfirmAsync("Do you want to delete the configuration", "Delete configuration", "Yes", "No");
                if (!confirm)
                {
                    return false;
                }
            }

            var storageFolder = StorageLocation;
            var fileName = projectName + Constants.ProjectFileExtension;
            // A missing project file counts as already deleted; its metadata file is then left as
            // it is.
            if (await storageFolder.CheckExistsAsync(fileName) != ExistenceCheckResult.FileExists)
            {
                return true;
            }

            //Remove from meta data list
            var project = Projects
                .Where(x => x.Name == projectName)
                .FirstOrDefault();
            if (project != null)
            {
                // The list entry is removed before the files, so the UI drops it even if a file
                // delete then throws.
                Projects.Remove(project);
            }

            var storageFile = await storageFolder.GetFileAsync(fileName);
            await storageFile.DeleteAsync();
            // Metadata is removed last and its failures are swallowed, so a leftover metadata file
            // never fails the delete.
            await DeleteMetadataFileAsync(projectName);

            return true;
        }

        /// <summary>
        /// Deletes the metadata file.
        /// </summary>
        /// <param name="projectName">Name of the project.</param>
        private async Task DeleteMetadataFileAsync(string projectName)
        {
            var storageFolder = StorageLocation;
            var fileName = projectName + Constants.MetaFileExtension;
            if (await storageFolder.CheckExistsAsync(fileName) != ExistenceCheckResult.FileExists)
            {
                return;
            }

            try
            {
                var storageFile = await storageFolder.GetFileAsync(fileName);
                await storageFile.DeleteAsync();
            }
            catch (Exception)
            {
                //Ignore
            }
        }

        /// <inheritdoc/>
        public async Task<ProjectViewModel> LoadAsync(string projectName)
        {
            try
            {
                var storageFolder = StorageLocation;
                var fileName = projectName + Constants.ProjectFileExtension;

                //Load Project File
                if (await storageFolder.CheckExistsAsync(fileName) == ExistenceCheckResult.NotFound)
                {
                    return null;
                }

                //Load metadata
                var project = await LoadMetadata(projectName);
                // A project file with no valid metadata cannot be opened, so the project file is
                // removed and null returned.
                if (project == null)
                {
                    //Something wrong with the project - delete it!
                    var storageFile = await storageFolder.GetFileAsync(fileName);
                    await storageFile.DeleteAsync();
                    return null;
                }
                    
                //Load Project File
                var storageProject = await storageFolder.GetFileAsync(fileName);
                var projectFile = await storageProject.ReadAllTextAsync();

                // An empty project file returns null but, unlike bad metadata, is not deleted.
                if (string.IsNullOrEmpty(projectFile))
                {
                    return null;
                }

                //Create Project from file
                var transmitter = await m_TransmitterFactory.CreateTransmitter(projectFile, project.ProjectMetadata);

                //Return the new project View Model
                return new ProjectViewModel(m_TransmitterFactory.Create(transmitter), projectName)
                {
                    IsDirty = false
                };
            }
            catch (Exception ex)
            {
                // Any failure while building the project alerts the user and then silently deletes
                // both files of that configuration.
                await m_DialogService.AlertAsync($"Failed to load configuration! Exception = {ex.Message}", "Error", null);
                await DeleteAsync(projectName , true);
            }

            return null;
        }


        /// <inheritdoc/>
        public async Task<bool> SaveAsync(ProjectViewModel project)
        {
                

            ProjectMetadataViewModel metadata;
            try
            {
                var storageFolder = this.StorageLocation;
                var fileName = string.Empty;

                //Get new project name if not provided
                if (string.IsNullOrEmpty(project.Name))
                {
                    var result = await m_DialogService.PromptAsync("Enter configuration name", "Save configuration");
                    if (!result.Ok || string.IsNullOrEmpty(result.Text))
                    {
                        return false;
                    }

                    // Text from the prompt is used as given; an empty answer saves nothing.
                    fileName = result.Text + Constants.ProjectFileExtension;
                    if (await storageFolder.CheckExistsAsync(fileName) == ExistenceCheckResult.FileExists)
                    {
                        var confirm = await m_DialogService.ConfirmAsync("Configuration name already exists, overwrite?", "Warning", "Yes", "No");
                        if (!confirm)
                        {
                            return false;
                        }
                    }

                    // Named only once confirmed, so a refused overwrite leaves the project unnamed.
                    project.Name = result.Text;
                }
                else
                {
                    fileName = project.Name + Constants.ProjectFileExtension;
                }

                //Serialise the object
                var storageFile = await storageFolder.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting);
                var configuration = string.Empty;
                // Serialisation runs off the calling thread so large configurations do not block
                // the UI.
                await Task.Factory.StartNew(() =>
                {
                    configuration = JsonConvert.SerializeObject(project.TransmitterViewModel.Transmitter, Formatting.Indented);
                });
                await storageFile.WriteAllTextAsync(configuration);

                //Write Meta data
                metadata = await WriteMetadata(fileName,project);

                //Update project status and list
                project.IsDirty = false;
                // Only new names are added; saving an existing project keeps its existing list
                // entry.
                if (Projects.Where(x=>x.Name == project.Name).FirstOrDefault() == null)
                {
                    Projects.Add(metadata);
                }
            }
            catch (Exception ex)
            {
                await m_DialogService.AlertAsync($"Failed to save configuration! Exception = {ex.Message}", "Error", null);

                // On failure the entry is taken out of the list, so a project whose save failed no
                // longer shows even if older files remain.
                var existingProject = Projects
                    .Where(x => x.Name == project.Name)
                    .FirstOrDefault();

                if (existingProject != null)
                {
                    
                    Projects.Remove(existingProject);
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Loads the configuration summary from storage.
        /// </summary>
        /// <param name="projectName">Name of the configuration.</param>
        /// <returns>
        /// The configuration corresponding to the name, or null if none can be resolved.
        /// </returns>
        private async Task<ProjectMetadataViewModel> LoadMetadata(string projectName)        
        {
            try
            {
                var storageFolder = StorageLocation;
                // The metadata file shares the project's base name and differs only in extension.
                var fileName = projectName + Constants.MetaFileExtension;

                //Load Project File
                if (await storageFolder.CheckExistsAsync(fileName) != ExistenceCheckResult.FileExists)
                {
                    return null;
                }

                //Load metadata
                var storageProject = await storageFolder.GetFileAsync(fileName);
                var projectFile = await storageProject.ReadAllTextAsync();

                if (string.IsNullOrEmpty(projectFile))
                {
                    return null;
                }

                //Create Project from file
                ProjectMetadata project = null;

                // Put this on a different thread as it blocking UI.
                await Task.Factory.StartNew(() =>
                {
                    project = JsonConvert.DeserializeObject<ProjectMetadata>(projectFile);
                });

                //Check valid project file
                if (project == null || string.IsNullOrEmpty(project.ManufactureId) || string.IsNullOrEmpty(project.ProductId) || string.IsNullOrEmpty(project.Name))
                {
                    return null;
                }


                // The catalogue lookup may find no match; the view model is built with whatever it
                // returns.
                var transmitter = m_TransmitterService.GetTransmitterByProductId(project.ProductId);

                return new ProjectMetadataViewModel(project, transmitter);
            }
            catch (Exception)
            {
                // Every read or parse failure becomes null, which callers treat as invalid
                // metadata.
                return null;
            }
        }


        /// <summary>
        /// Writes the metadata.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="project">The project.</param>
        /// <returns>The summary of the project</returns>
        private async Task<ProjectMetadataViewModel> WriteMetadata(string fileName, ProjectViewModel project)
        {
            var storageFolder = this.StorageLocation;
            var summaryFileName = System.IO.Path.ChangeExtension(fileName, Constants.MetaFileExtension);

            // ReplaceExisting makes each save overwrite the previous summary instead of failing on
            // collision.
            var storageSummaryFile = await storageFolder.CreateFileAsync(summaryFileName, CreationCollisionOption.ReplaceExisting);
            var configurationSummary = string.Empty;

            // The summary holds only the ids and name needed to list the project without loading
            // the full configuration.
            var summary = new ProjectMetadata(project.TransmitterViewModel.Transmitter.Metadata.ManufactureId, project.TransmitterViewModel.Transmitter.Metadata.ProductId, project.Name);
            await Task.Factory.StartNew(() =>
            {
                configurationSummary = JsonConvert.SerializeObject(summary, Formatting.Indented);
            });

            await storageSummaryFile.WriteAllTextAsync(configurationSummary);


            var transmitter = m_TransmitterService.GetTransmitterByProductId(summary.ProductId);            

            return new ProjectMetadataViewModel(summary, transmitter);
        }
    }
}
