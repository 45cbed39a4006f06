/*
 * Presents sensor types as named groups for selection and signals the end of the selection to
 * whoever awaits it. Assigning SensorTypes rebuilds GroupedSensorTypes, ordered by group name with
 * an "Other" group moved last. The command closes the modal page and then completes
 * TaskCompletionSource, so a caller must assign that source first.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using MineTra.Transmitters;
using Okra.Core;
using Okra.Navigation;
using Splat;

namespace MineTra.ViewModels {
    public class SelectSensorTypeViewModel : ViewModelBase {
        public SelectSensorTypeViewModel() {
            SelectSensorTypeCommand = new DelegateCommand(SelectSensorType);
        }
        public ICommand SelectSensorTypeCommand { get; private set; }

        public System.Threading.Tasks.TaskCompletionSource<bool> TaskCompletionSource { get; set; }

        /// <summary>
        /// The modal is popped before the task completes, so awaiting code resumes with the page
        /// already closed. SetResult throws once a result exists, so one source can be completed
        /// only once.
        /// </summary>
        private async void SelectSensorType() {
            await App.Current.MainPage.Navigation.PopModalAsync();
            TaskCompletionSource.SetResult(true);
        }

        /// <summary>
        /// Holds the available sensor types and their groups 
        /// </summary>
        private SensorType[] m_SensorTypes;
        public SensorType[] SensorTypes {
            get { return m_SensorTypes; }
            set {
                m_SensorTypes = value;
                GroupedSensorTypes = GroupSensorTypes();
            }
        }
        public ObservableCollection<GroupedList> GroupedSensorTypes { get; private set; }

        private string m_SelectedSensorTypeName;
        public string SelectedSensorTypeName {
            get {
                return m_SelectedSensorTypeName;
            }
            set {
                SetProperty<string>(ref m_SelectedSensorTypeName, value);
            }
        }

        private ObservableCollection<GroupedList> GroupSensorTypes() {
            ObservableCollection<GroupedList> groupedSensorTypes = new ObservableCollection<GroupedList>();
            GroupedList groupedOther = null;
            // Group items on group, order by groups  
            var query = from item in this.SensorTypes
                        group item by item.Group into g
                        orderby g.Key
                        select new { GroupName = g.Key, Items = g.Select(item => item.Name).Distinct() };
            // Example: groups "Pressure", "Other" and "Flow" arrive as Flow, Other, Pressure;
            // Other is held back and appended after the loop, giving Flow, Pressure, Other.
            foreach (var g in query) {
                GroupedList info = new GroupedList();
                info.Name = g.GroupName;
                foreach (var item in g.Items) {
                    info.Add(item);
                }
                if (info.Name == "Other") {
                    groupedOther = info;
                } else {
                    groupedSensorTypes.Add(info);
                }
            }
            if (groupedOther != null) {
                groupedSensorTypes.Add(groupedOther);
            }
            return groupedSensorTypes;
        }
    }
}
