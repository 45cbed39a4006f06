/*
 * Lists the saved configuration projects and runs per-project actions from a context menu.
 * Activate starts loading the metadata through IProjectService and then raises Projects, which
 * returns the service's own collection. The duplicate, rename and delete commands close the menu
 * and call the service with the project's name. Open loads the full project and navigates to the
 * configuration page with that project as the argument. IsMenuOpen and CurrentProject together
 * track whose menu is open, and both are reset when leaving the page.
 */
using System;
using System.Collections.ObjectModel;
using System.Composition;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MineTra.Services;
using Okra.Core;
using Okra.Navigation;

namespace MineTra.ViewModels
{
    [ViewModelExport(typeof(ProjectsViewModel))]
    public class ProjectsViewModel : ViewModelBase
    {
        private bool m_IsMenuOpen;
        /// <summary>
        /// Project whose menu is open; it is null whenever the menu is closed by ToggleMenuIsOpen
        /// or CloseMenu.
        /// </summary>
        private ProjectMetadataViewModel m_CurrentProject;

        private IProjectService ProjectService { get; set; }

        public DelegateCommand<ProjectMetadataViewModel> OpenCommand { get; private set; }

        public DelegateCommand<ProjectMetadataViewModel> DuplicateProjectCommand { get; private set; }

        public DelegateCommand<ProjectMetadataViewModel> RenameProjectCommand { get; private set; }

        public DelegateCommand<ProjectMetadataViewModel> DeleteProjectCommand { get; private set; }

        public DelegateCommand<ProjectMetadataViewModel> ToggleMenuCommand { get; private set; }

        private IDialogService m_DialogService;

        private ISettingsService m_SettingsService;

        [ImportingConstructor]
        public ProjectsViewModel(
            IProjectService projectService, 
            ISettingsService settingsService, 
            IDialogService dialogService
        )
        {
            m_DialogService = dialogService;
            m_SettingsService = settingsService;

            ProjectService = projectService;

            OpenCommand = new DelegateCommand<ProjectMetadataViewModel>(project =>
            {
                Open(project);
            });

            DuplicateProjectCommand = new DelegateCommand<ProjectMetadataViewModel>(project =>
            {
                DuplicateProject(project);
            });

            RenameProjectCommand = new DelegateCommand<ProjectMetadataViewModel>(project =>
            {
                RenameProject(project);
            });

            DeleteProjectCommand = new DelegateCommand<ProjectMetadataViewModel>(project =>
            {
                DeleteProject(project);
            });

            ToggleMenuCommand = new DelegateCommand<ProjectMetadataViewModel>(project =>
            {
                ToggleMenuIsOpen(project);
            });


            Title = "My Configurations";
        }

        private void ToggleMenuIsOpen(ProjectMetadataViewModel projectClicked)
        {
            IsMenuOpen = !IsMenuOpen;
            // Clicking any project while a menu is open closes the menu and does not switch to the
            // new project. For example, if A's menu is open, clicking B sets IsMenuOpen to false
            // and CurrentProject to null.
            CurrentProject = IsMenuOpen ? projectClicked : null;
        }

        protected override void NavigatingFrom(PageNavigationMode navigationMode)
        {
            // Resets the menu state before leaving, so the page does not come back with a menu
            // still open.
            CloseMenu();
            base.NavigatingFrom(navigationMode);
        }

        private void CloseMenu()
        {
            IsMenuOpen = false;
            CurrentProject = null;
        }

        public bool IsMenuOpen
        {
            get { return m_IsMenuOpen; }
            set
            {
                SetProperty(ref m_IsMenuOpen, value);
            }
        }

        public ProjectMetadataViewModel CurrentProject
        {
            get { return m_CurrentProject; }
            set
            {
                SetProperty(ref m_CurrentProject, value);
            }
        }

        private bool m_IsDeleting;

        /// <summary>
        /// Only IsMenuOpen is cleared here, so CurrentProject still holds the deleted entry until
        /// the next toggle or navigation.
        /// </summary>
        private async void DeleteProject(ProjectMetadataViewModel project)
        {
            IsMenuOpen = false;

            var deleted = await ProjectService.DeleteAsync(project.Name, false);

            // The deleting indicator appears only on success and lasts 700 ms; this method does
            // not reload the list itself.
            if (deleted)
            {
                IsDeleting = true;
                await Task.Delay(700);
                IsDeleting = false;
            }
        }

        public bool IsDeleting
        {
            get { return m_IsDeleting; }
            set
            {
                SetProperty(ref m_IsDeleting, value);
            }
        }

        private async void RenameProject(ProjectMetadataViewModel project)
        {
            IsMenuOpen = false;

            // Only the current name is passed, and the returned result is not used here.
            await ProjectService.RenameAsync(project.Name);
        }

        private async void DuplicateProject(ProjectMetadataViewModel project)
        {
            IsMenuOpen = false;

            await ProjectService.Duplicate(project.Name);
        }

        protected override void Activate(PageInfo pageInfo)
        {
            LoadProjectsMetadata();
            base.Activate(pageInfo);
        }

        /// <summary>
        /// Starts from Activate without being awaited, so base.Activate runs before loading ends;
        /// the Projects notification is raised only once loading completes.
        /// </summary>
        private async void LoadProjectsMetadata()
        {
            await ProjectService.LoadProjectsMetadataAsync();

            OnPropertyChanged(() => Projects);
        }

        public ObservableCollection<ProjectMetadataViewModel> Projects
        {
            get
            {
                // Has no backing field; it returns the service's ObservableCollection, so changes
                // made to that collection reach the view through its own collection-change events.
                return ProjectService.Projects;
            }
        }

        private async void Open(ProjectMetadataViewModel selectedProjectMetadata)
        {
            // The loaded ProjectViewModel becomes the navigation argument that
            // ConfigurationViewModel.Activate reads with GetArguments.
            ProjectViewModel project = await ProjectService.LoadAsync(selectedProjectMetadata.Name);
            NavigationManager.NavigateTo(typeof(ConfigurationViewModel), project, false);
        }
    }
}
