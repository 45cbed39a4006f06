/*
 * Backs the page that edits one project's transmitter configuration. Activate takes the
 * ProjectViewModel passed as the navigation argument, shares it with IProjectService as the
 * current project, and raises change notifications for the derived display properties. Each Show
 * command opens a sub-page and passes it the project's TransmitterViewModel. On a back navigation
 * from a sub-page, the summaries are raised again so they show any edits. Save and delete go
 * through IProjectService and, on success, set IsSaving or IsDeleting for 700 ms. GoBack asks
 * whether to save before leaving a dirty project.
 */
using System;
using System.Collections.Generic;
using System.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using MineTra.Enums;
using MineTra.Services;
using MineTra.Transmitters;
using Okra.Core;
using Okra.Navigation;

namespace MineTra.ViewModels
{
    [ViewModelExport(typeof(ConfigurationViewModel))]
    public class ConfigurationViewModel : ViewModelBase
    {
        private ProjectViewModel m_Project;

        private readonly IBluetoothConnectionService m_ConnectionService;
        /// <summary>
        /// Selected error indication kept only for when no transmitter is loaded; when a
        /// transmitter exists, the CurrentErrorIndication getter reads the transmitter instead of
        /// this field.
        /// </summary>
        private ErrorIndicationViewModel m_CurrentErrorIndication;

        [ImportingConstructor]
        public ConfigurationViewModel(
            IProjectService projectService, 
            IDialogService dialogService,
            IBluetoothConnectionService connectionService)
        {
            m_ConnectionService = connectionService;

            ProjectService = projectService;
            DialogService = dialogService;

            Title = "Configuration";

            TransmitterInfoCommand = new DelegateCommand(() =>
            {
                ShowTransmitterInfo();
            });

            TransmitterTagCommand = new DelegateCommand(() =>
            {
                ShowTransmitterTag();
            });

            SensorTypeCommand = new DelegateCommand(() =>
            {
                ShowSensorType();
            });

            TemperatureCommand = new DelegateCommand(() =>
            {
                ShowTemperature();
            });

            SaveCommand = new DelegateCommand(async () =>
            {
                await SaveAsync();
            });

            SendConfigurationCommand = new DelegateCommand(() =>
            {
                SendConfiguration();
            });

            DeleteCommand = new DelegateCommand(async () =>
            {
                await DeleteAsync();
            });

            ErrorMonitoringCommand = new DelegateCommand(() =>
            {
                ShowErrorMonitoring();
            });

            OutputCommand = new DelegateCommand(() =>
            {
                ShowOutput();
            });

            ErrorCorrectionCommand = new DelegateCommand(() =>
            {
                ShowErrorCorrection();
            });

            ErrorIndications = new List<ErrorIndicationViewModel>();

            HartCommand = new DelegateCommand(() =>
            {
                ShowHart();
            });

            // Adds one entry for each value Enum.GetValues returns, so every ErrorIndication value
            // has a view model the picker can select and the getter can match.
            foreach (ErrorIndication ei in Enum.GetValues(typeof(ErrorIndication)))
            {
                ErrorIndications.Add(new ErrorIndicationViewModel(ei));
            }
        }

        /// <summary>
        /// Built once in the constructor and never replaced; CurrentErrorIndication returns one of
        /// these same instances, so a bound selection can match by reference.
        /// </summary>
        public List<ErrorIndicationViewModel> ErrorIndications { get; private set; } 

        public ProjectViewModel Project
        {
            get { return m_Project; }
            set
            {
                SetProperty(ref m_Project, value);
            }
        }

        public string SensorTypeDescription
        {
            get { 
                // For example, a sensor named PT100 with 3 wires gives "PT100, 3 wires"; with no
                // project, the null parts interpolate as empty and the text is ", wires".
                return $"{m_Project?.TransmitterViewModel.SensorType.Name}, {m_Project?.TransmitterViewModel.SensorType.Wires} wires"; 
            }
        }

        public bool CanDeleteProject
        {
            get
            {
                // Delete works by name, so a project with a null Name cannot be deleted; Activate
                // and SaveAsync raise this property again.
                return Project != null && Project.Name != null;
            }
        }

        private IProjectService ProjectService { get; set; }

        private IDialogService DialogService { get; set; }

        public ICommand TransmitterInfoCommand { get; private set; }

        public ICommand TransmitterTagCommand { get; private set; }

        public ICommand SensorTypeCommand { get; private set; }

        public ICommand TemperatureCommand { get; private set; }

        public DelegateCommand SendConfigurationCommand { get; private set; }

        public ICommand SaveCommand { get; private set; }

        public DelegateCommand DeleteCommand { get; private set; }

        public ICommand ErrorMonitoringCommand { get; private set; }

        public ICommand OutputCommand { get; private set; }

        public ICommand ErrorCorrectionCommand { get; private set; }

        public ICommand HartCommand { get; private set; }

        /// <summary>
        /// Typed as object so a binding can assign any selection. The getter finds the
        /// ErrorIndications entry equal to the transmitter's SensorBreak value and returns null
        /// through FirstOrDefault if none matches.
        /// </summary>
        public object CurrentErrorIndication
        {
            get
            {
                if (Project?.TransmitterViewModel?.Transmitter != null)
                {
                    return ErrorIndications.Where(x => x.ErrorIndication == Project.TransmitterViewModel.Transmitter.SensorBreak).FirstOrDefault();
                }
                else
                {
                    return m_CurrentErrorIndication;
                }
            }
            set
            {
                // A binding that clears the selection leaves both the stored value and the
                // transmitter unchanged.
                if (value == null) return;

                // A value of another type becomes null here, so the transmitter is not touched,
                // but the notification below is still raised.
                m_CurrentErrorIndication = value as ErrorIndicationViewModel;

                if (m_CurrentErrorIndication != null && Project?.TransmitterViewModel?.Transmitter != null)
                {
                    // One selection writes the same indication to both SensorBreak and
                    // SensorShortCircuit.
                    Project.TransmitterViewModel.Transmitter.SensorBreak = m_CurrentErrorIndication.ErrorIndication;
                    Project.TransmitterViewModel.Transmitter.SensorShortCircuit = m_CurrentErrorIndication.ErrorIndication;
                }

                OnPropertyChanged(nameof(CurrentErrorIndication));
            }
        }

        private void ShowTransmitterInfo()
        {
            // Project must already be set by Activate; a null Project throws here when the command
            // runs.
            NavigationManager.NavigateTo(typeof(TransmitterInfoViewModel), Project.TransmitterViewModel, false);
        }

        private void ShowTransmitterTag()
        {
            NavigationManager.NavigateTo(typeof(TransmitterTagViewModel), Project.TransmitterViewModel, false);
        }

        private void ShowSensorType()
        {
            NavigationManager.NavigateTo(typeof(SensorTypeViewModel), Project.TransmitterViewModel, false);
        }

        private void ShowTemperature()
        {
            NavigationManager.NavigateTo(typeof(RangeViewModel), Project.TransmitterViewModel, false);
        }

        private void ShowErrorMonitoring()
        {
            NavigationManager.NavigateTo(typeof(ErrorMonitoringViewModel), Project.TransmitterViewModel, false);
        }

        private void ShowOutput()
        {
            NavigationManager.NavigateTo(typeof(OutputViewModel), Project.TransmitterViewModel, false);
        }

        private void ShowErrorCorrection()
        {
            NavigationManager.NavigateTo(typeof(ErrorCorrectionViewModel), Project.TransmitterViewModel, false);
        }

        private void ShowHart()
        {
            NavigationManager.NavigateTo(typeof(HartViewModel), Project.TransmitterViewModel, false);
        }

        protected override void Activate(PageInfo pageInfo)
        {
            Project = pageInfo.GetArguments<ProjectViewModel>();
            // Shares the edited project through the service, so SendConfiguration can pass only an
            // action and not the project.
            ProjectService.CurrentProject = Project;
            // These properties are computed and have no setters that notify, so the page learns of
            // new values only from these calls.
            OnPropertyChanged(() => CanDeleteProject);
            OnPropertyChanged(() => SensorTypeDescription);
            OnPropertyChanged(() => ErrorCorrectionStatus);

            base.Activate(pageInfo);
        }

        protected override void NavigatedTo(PageNavigationMode navigationMode)
        {
            // Only a return from a sub-page raises these again, because the sub-page may have
            // changed the transmitter; the error indication is raised on every arrival.
            if (navigationMode == PageNavigationMode.Back)
            {
                OnPropertyChanged(() => Project);
                OnPropertyChanged(() => SensorTypeDescription);
                OnPropertyChanged(() => ErrorCorrectionStatus);
            }
            OnPropertyChanged(() => CurrentErrorIndication);
            base.NavigatedTo(navigationMode);
        }

        private void SendConfiguration()
        {
            // Opens the connect page with a Write action and no project argument.
            NavigationManager.NavigateTo(typeof(ConnectViewModel), new ConnectDeviceArguments(ConnectDeviceAction.Write), false);
        }

        public string ErrorCorrectionStatus
        {
            get
            {
                // Shows "OFF" both when no transmitter is loaded and when error correction is
                // disabled.
                if (m_Project?.TransmitterViewModel?.Transmitter == null) return "OFF";
                return m_Project.TransmitterViewModel.Transmitter.IsErrorCorrectionEnabled ? "ON" : "OFF";
            }
        }

        private bool m_IsSaving;

        /// <summary>
        /// The service reports success as a bool. Only a successful save sets IsSaving, for 700 ms.
        /// CanDeleteProject is raised in every case, because a save can change whether the project
        /// has a name.
        /// </summary>
        private async Task SaveAsync()
        {
            var saved = await ProjectService.SaveAsync(Project);

            if (saved)
            {
                IsSaving = true;
                await Task.Delay(700);
                IsSaving = false;
            }

            OnPropertyChanged(() => CanDeleteProject);
        }

        private async Task DeleteAsync()
        {
            // Stops early when there is no project or no name, so DeleteAsync is never called with
            // a null Name.
            if (!CanDeleteProject) return;

            var deleted = await ProjectService.DeleteAsync(Project.Name, false);

            if (deleted)
            {
                IsDeleting = true;
                await Task.Delay(700);
                IsDeleting = false;
                // Leaves through the overridden GoBack, so a project still marked dirty shows the
                // save prompt first.
                GoBack();
            }
        }

        public bool IsSaving
        {
            get { return m_IsSaving; }
            set
            {
                SetProperty(ref m_IsSaving, value);
            }
        }

        private bool m_IsDeleting;

        public bool IsDeleting
        {
            get { return m_IsDeleting; }
            set
            {
                SetProperty(ref m_IsDeleting, value);
            }
        }

        internal override void GoBack()
        {
            // With no project, pressing back does nothing and the page stays open.
            if (Project == null) return;

            if (Project.IsDirty)
            {
                var config = new ConfirmConfig();
                config.UseYesNo();
                config.Title = "Save";
                config.Message = "Save configuration?";
                // The callback always navigates back, whatever the answer. On yes, it awaits the
                // save first and does not check whether the save succeeded.
                config.OnAction = async (result) =>
                {
                    if (result)
                    {
                        await ProjectService.SaveAsync(Project);
                    }
                    base.GoBack();
                };
                // The navigation itself happens inside OnAction once the user answers, not after
                // this call.
                DialogService.Confirm(config);
            }
            else
            {
                base.GoBack();
            }
        }
    }
}
