/*
 * Polls a transmitter for readings while the page is shown and plots them on an OxyPlot line
 * chart. It also shows the latest value with running min, max and mean in a numeric view, and
 * keeps an in-memory log that can be mailed as a semicolon-separated CSV file. Activate builds the
 * plot and axes from the navigation arguments, NavigatedTo starts a one-shot timer loop and
 * NavigatingFrom stops it. Each read in ReadValuesAsync converts the value, appends it to the
 * series and the log, then on the UI thread redraws and sets CurrentLogValue, which feeds the
 * statistics and raises notifications for the display strings. A lost connection alerts the user,
 * closes all connections and navigates back.
 */
using MineTra.Fonts;
using MineTra.Services;
using MineTra.Utilities;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using PCLStorage;
using Okra.Core;
using Okra.Navigation;
using Plugin.Messaging;
using Plugin.Settings.Abstractions;
using System;
using System.Collections.Generic;
using System.Composition;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace MineTra.ViewModels
{
    [ViewModelExport(typeof(MonitoringViewModel))]
    public class MonitoringViewModel : ViewModelBase
    {
        #region Constructors

        /// <summary>
        /// Services arrive through composition. The transmitter, connection service and fake-data
        /// flag are not known here and are filled in later by Activate from the page arguments.
        /// </summary>
        [ImportingConstructor]
        public MonitoringViewModel(ISettingsService settingsService, IDialogService dialogService, IMessageService messageService)
        {
            Title = "Monitoring";
            // Starting at "OK" keeps HasDeviceStatus false until a read reports some other status.
            DeviceStatus = "OK";
            m_SettingsService = settingsService;
            m_DialogService = dialogService;
            m_MessageService = messageService;

            // The plot is the default view; it is only visible in portrait, since landscape forces
            // the numeric view.
            MonitoringType = MonitoringType.Plot;

            m_LogData = new List<LogDataRecord>();

            ResetZoomCommand = new DelegateCommand(() => ResetZoom());

            MonitoringTypeToggleCommand = new DelegateCommand(() => MonitoringTypeToggle());

            // LogToCsv is async void, so the command returns before the file has been written and
            // mailed.
            LogToCsvCommand = new DelegateCommand(() => LogToCsv());

            SimulationCommand = new DelegateCommand(() => ConfigSimulation());
                
            SettingsCommand = new DelegateCommand(() => ShowSettings());
        }

        #endregion

        #region public properties

        public PlotModel Plotter
        {
            get { return m_Plotter; }
            set { SetProperty(ref m_Plotter, value, nameof(Plotter)); }
        }

        public bool IsLandscape
        {
            get { return m_IsLandscape; }
            set
            {
                // Orientation flips which view is active and changes the size breakpoints. The
                // dependent flags are raised and the numeric sizes recomputed only when the value
                // actually changes.
                if (SetProperty(ref m_IsLandscape, value, nameof(IsLandscape)))
                {
                    OnPropertyChanged(() => IsPlotActive);
                    OnPropertyChanged(() => IsNumericActive);

                    UpdateNumericDimensions();
                }
            }
        }

        public string MonitoringTypeToggleText
        {
            get
            {
                // The label names the mode the toggle would switch to, not the current one.
                if(MonitoringType == MonitoringType.Numeric)
                {
                    return "Show Plot";
                }
                return "Show Numeric";
            }
        }

        public string DeviceStatus
        {
            get { return m_DeviceStatus; }
            // HasDeviceStatus is derived from DeviceStatus, so it is raised along with it.
            set { if (SetProperty(ref m_DeviceStatus, value, nameof(DeviceStatus))) OnPropertyChanged(() => HasDeviceStatus); }
        }

        public string Data
        {
            get
            {
                // Empty until the first successful read sets CurrentLogValue.
                if(CurrentLogValue == null)
                {
                    return "";
                }

                StringBuilder data = new StringBuilder();
                // FormatData converts the raw reading into the transmitter unit before formatting.
                // The result is the value, a space and the unit name, optionally followed by ",
                // Loop Current: " and the current to three decimals.
                data.Append(FormatData(CurrentLogValue.LogValue));
                data.Append(string.Format(" {0}", m_TransmitterViewModel.SensorType.UnitDisplayName(m_TransmitterViewModel.Transmitter.Unit)));

                // FormatLoopCurrent returns empty for a null current, which drops the whole loop
                // current part. Fake data sets the current to 0, so it still shows 0.000 mA.
                if (!string.IsNullOrEmpty(FormatLoopCurrent(CurrentLogValue.LogCurrent)))
                {
                    data.Append(", ");
                    data.Append("Loop Current: ");
                    data.Append(FormatLoopCurrent(CurrentLogValue.LogCurrent));
                }
                return data.ToString();
            }
        }

        public bool HasDeviceStatus
        {
            get
            {
                // Only a status other than "OK" or empty is worth showing, for example "Last read
                // failed" or "FakeData".
                if (DeviceStatus == "OK" || string.IsNullOrEmpty(DeviceStatus))
                {
                    return false;
                }
                return true;
            }
        }

        public string ConnectionIcon
        {
            get { return m_ConnectionIcon; }
            set
            {
                SetProperty(ref m_ConnectionIcon, value, nameof(ConnectionIcon));
            }
        }

        public MonitoringType MonitoringType
        {
            get { return m_MonitoringType; }
            set
            {
                if (SetProperty(ref m_MonitoringType, value, nameof(MonitoringType)))
                {
                    OnPropertyChanged(() => IsPlotActive);
                    OnPropertyChanged(() => IsNumericActive);
                    OnPropertyChanged(() => MonitoringTypeToggleText);
                }
            }
        }

        public bool IsPlotActive
        {
            // Landscape forces the numeric view whatever MonitoringType says, so both flags depend
            // on both properties and are raised from both setters.
            get { return (MonitoringType == MonitoringType.Plot) && !IsLandscape; }
        }

        public bool IsNumericActive
        {
            get { return (MonitoringType == MonitoringType.Numeric || IsLandscape); }
        }

        public ICommand ResetZoomCommand { get; private set; }

        public ICommand MonitoringTypeToggleCommand { get; private set; }

        public ICommand LogToCsvCommand { get; private set; }

        public ICommand SimulationCommand { get; private set; }

        public ICommand SettingsCommand { get; private set; }

        #endregion

        #region event handlers

        /// <summary>
        /// The timer is one-shot (period Infinite) and is armed only after the first read. Each tick
        /// re-arms it only after its read finishes, so reads never overlap. It exists before the
        /// first read, so a StopMonitoring during that read leaves nothing to arm.
        /// </summary>
        private async void StartMonitoring()
        {
            m_MonitoringTimer = new Timer(OnMonitoringTimerTick, null, Timeout.Infinite, Timeout.Infinite);
            await ReadValuesAsync();
            m_MonitoringTimer?.Change(MonitoringInterval, Timeout.Infinite);
        }

        /// <summary>
        /// Runs on a thread pool thread. The null-conditional Change matters because StopMonitoring
        /// may have disposed and cleared the timer while the read was awaited, and in that case the
        /// loop simply ends.
        /// </summary>
        private async void OnMonitoringTimerTick(object state)
        {
            await ReadValuesAsync();
            m_MonitoringTimer?.Change(MonitoringInterval, Timeout.Infinite);
        }

        private void ResetZoom()
        {
            // Reset undoes user zoom and pan on each axis, and InvalidatePlot(true) redraws with
            // the data refreshed.
            foreach (var axis in Plotter.Axes)
            {
                axis.Reset();
            }
            Plotter.InvalidatePlot(true);
        }

        private void MonitoringTypeToggle()
        {
            if(MonitoringType == MonitoringType.Numeric)
            {
                MonitoringType = MonitoringType.Plot;
            }
            else
            {
                MonitoringType = MonitoringType.Numeric;
            }
        }

        /// <summary>
        /// Builds the whole CSV in memory and writes it under the message service's attachment
        /// path. It then mails the file as an attachment with the file name as subject, or shows an
        /// alert when mail is not available.
        /// </summary>
        private async void LogToCsv()
        {
            // Columns are separated by semicolons; the two Unit columns belong to temperature and
            // current in that order.
            string csvContent = "Date;Time;Temperature;Unit;CurrentLoop;Unit;Status\n";

            // The log is copied with ToArray before looping, because timer ticks can add records
            // while the file is being built; the lock keeps the copy from meeting an Add.
            LogDataRecord[] logRecords;
            lock (m_LogData)
            {
                logRecords = m_LogData.ToArray();
            }

            foreach (LogDataRecord logRecord in logRecords)
            {
                string date = logRecord.LogTime.ToString("yyyy-MM-dd");
                string time = logRecord.LogTime.ToString("HH:mm:ss");

                // Invariant culture gives a dot as decimal separator whatever the device locale,
                // so 23.456 becomes "23.46".
                string temperature = logRecord.LogTemperature.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
                string temperatureUnit = logRecord.LogTemperatureUnit.ToString();

                // A missing loop current leaves its column empty, while the unit column still
                // reads mA because every record is logged with that unit.
                string current = logRecord.LogCurrent?.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) ?? "";
                string currentUnit = logRecord.LogCurrentUnit.DisplayName;

                csvContent += $"{date};{time};{temperature};{temperatureUnit};{current};{currentUnit};{logRecord.DeviceStatus}\n";
            }

            // A local timestamp down to the second keeps successive exports apart unless two
            // happen within the same second.
            string fileName = $"MonitorLog_{DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss")}.csv";

            string tempPath = Path.Combine(m_MessageService.PathForAttachments, fileName);
            // WriteAllText replaces any existing file of the same name.
            File.WriteAllText(tempPath, csvContent);

            if (m_MessageService.CanSendEmail)
            {
                IEmailMessage emailMessage = m_MessageService.NewEmailMessageBuilder()
                .Subject(fileName)
                .WithAttachment(tempPath, "text/csv").Build();

                await m_MessageService.SendEmailAsync(emailMessage);
            }
            else
            {
                await m_DialogService.AlertAsync("Mail has not been setup!");
            }
        }

        private void ConfigSimulation()
        {
            // The connection service is passed as the navigation argument so the simulation page
            // works on the same connection. On return, NavigatedTo sees Back mode and resets the
            // collected data.
            NavigationManager.NavigateTo(typeof(ConfigSimulationViewModel), m_ConnectionService, false);
        }

        private void ShowSettings()
        {
            NavigationManager.NavigateTo(typeof(MonitoringSettingsViewModel), false);
        }

        #endregion

        #region public members

        /// <summary>
        /// Holds the raw, unconverted reading; every display string converts it through FormatData.
        /// The setter feeds the new LogValue to the statistics, so it expects a non-null value, and
        /// a value that SetProperty reports as unchanged adds no sample.
        /// </summary>
        public LogValueViewModel CurrentLogValue
        {
            get { return m_CurrentLogValue; }
            set
            {
                if (SetProperty(ref m_CurrentLogValue, value, nameof(CurrentLogValue)))
                {
                    m_StatsCollector.AddSample(m_CurrentLogValue.LogValue);

                    OnPropertyChanged(() => Data);
                    OnPropertyChanged(() => CurrentData);
                    OnPropertyChanged(() => CurrentStats);
                }
            }
        }

        /// <summary>
        /// "--.--" is the placeholder before the first reading. The unit name follows the number
        /// directly with no space.
        /// </summary>
        public string CurrentData
        {
            get
            {
                if (CurrentLogValue == null)
                {
                    return "--.--";
                }

                return $"{FormatData(CurrentLogValue.LogValue)}{UnitDisplayName}";
            }
        }

        /// <summary>
        /// The statistics are kept over raw values and each one is converted when formatted. They
        /// cover every reading since the collector was last replaced.
        /// </summary>
        public string CurrentStats
        {
            get
            {
                if (!m_StatsCollector.HasSamples)
                {
                    return "";
                }

                return $"Min: {FormatData(m_StatsCollector.Min)}{UnitDisplayName}, Max: {FormatData(m_StatsCollector.Max)}{UnitDisplayName}, Mean: {FormatData(m_StatsCollector.Mean)}{UnitDisplayName}";
            }
        }

        /// <summary>
        /// These four size properties start at 10 and are overwritten by UpdateNumericDimensions
        /// from the orientation and the expected text length.
        /// </summary>
        public int CurrentDataFontSize
        {
            get { return m_CurrentDataFontSize; }
            set
            {
                SetProperty(ref m_CurrentDataFontSize, value, nameof(CurrentDataFontSize));
            }
        }

        public int CurrentStatsFontSize
        {
            get { return m_CurrentStatsFontSize; }
            set
            {
                SetProperty(ref m_CurrentStatsFontSize, value, nameof(CurrentStatsFontSize));
            }
        }

        public int CurrentDataHeightRequest
        {
            get { return m_CurrentDataHeightRequest; }
            set
            {
                SetProperty(ref m_CurrentDataHeightRequest, value, nameof(CurrentDataHeightRequest));
            }
        }

        public int CurrentStatsHeightRequest
        {
            get { return m_CurrentStatsHeightRequest; }
            set
            {
                SetProperty(ref m_CurrentStatsHeightRequest, value, nameof(CurrentStatsHeightRequest));
            }
        }

        #endregion

        #region private members

        /// <summary>
        /// Performs one measurement: it fetches or fakes a value, handles failure and
        /// disconnection, updates the axes, series and log, then publishes the value on the UI
        /// thread. It runs from the timer thread, so everything before RunOnUIThreadAsync happens
        /// off the UI thread.
        /// </summary>
        private async Task ReadValuesAsync()
        {
            try
            {
                // A non-null token source marks a read in progress, so an overlapping call returns
                // without reading.
                if (m_CancellationTokenSource != null)
                    return;

                // The token given to the device call is cancelled after ReadTimeout (20 seconds),
                // or earlier by StopMonitoring.
                m_CancellationTokenSource = new CancellationTokenSource(ReadTimeout);

                double data;

                double? current;

                if (m_UseFakeData)
                {
                    current = 0;
                    // Fake readings are uniform random values across the current Y axis range,
                    // offset by the constant 273 before use.
                    data = m_YAxis.Minimum + (new Random().NextDouble() * (m_YAxis.Maximum - m_YAxis.Minimum)) + 273;
                    DeviceStatus = "FakeData";
                }
                else
                {
                    MonitoringData monitoringData = await m_ConnectionService.GetMonitoringDataAsync(m_SettingsService.Password, m_CancellationTokenSource.Token);

                    // A null result is treated as a failed read while still connected, and as a
                    // lost connection otherwise.
                    if (monitoringData == null)
                    {
                        if (m_ConnectionService.IsConnected)
                        {
                            DeviceStatus = "Last read failed";
                            return;
                        }
                        else
                        {
                            DeviceStatus = "Disconnected.";

                            // The alert is awaited first so the user sees it before the
                            // connections are closed and the page is left.
                            await m_DialogService.AlertAsync("Connection Lost. Please exit Monitor View and try again!");

                            m_ConnectionService.CloseAll();

                            // Navigation is marshalled to the UI thread because this method runs
                            // from the timer thread.
                            await RunOnUIThreadAsync(() => GoBack()).ConfigureAwait(false);

                            return;
                        }
                    }

                    // The status is stored even when no value came back, so the status text still
                    // follows the device.
                    DeviceStatus = monitoringData.Status;

                    // Without a value nothing is plotted or logged for this tick; only the status
                    // changes.
                    if (monitoringData.Data == null)
                    {
                        return;
                    }

                    current = monitoringData.Current;

                    data = monitoringData.Data.Value;

                    // This is a case-insensitive substring match. A status containing "open" pins
                    // the value to the sensor's upper limit and one containing "short" pins it to
                    // the lower limit, so such readings plot at those limits instead of the
                    // reported value.
                    if (monitoringData.Status.ToLower().Contains("open"))
                    {
                        data = m_TransmitterViewModel.SensorType.UpperLimit;
                    }
                    else if (monitoringData.Status.ToLower().Contains("short"))
                    {
                        data = m_TransmitterViewModel.SensorType.LowerLimit;
                    }
                }

                // Pan limits follow the newest sample. With m_XVal at 700 and 600 or more points,
                // the user can pan only between 100 and 701.
                m_XAxis.AbsoluteMaximum = m_XVal + 1;

                m_XAxis.AbsoluteMinimum = m_XVal - Math.Min(LogBufferSize, m_PlotSeries.Points.Count);

                // The plot and the log take the converted temperature. CurrentLogValue below gets
                // the raw data, which FormatData converts when displayed.
                double temperature = m_TransmitterViewModel.SensorType.ConvertToUnit(data, m_TransmitterViewModel.Transmitter.Unit);
                AddPointToSeries(temperature);
                AddPointToMemoryLog(temperature, m_TransmitterViewModel.Transmitter.Unit, current, DeviceStatus);

                // m_XVal only grows, one step per plotted sample, until back navigation resets it
                // to 0.
                m_XVal++;

                // Both the redraw and the property change that updates bound text run on the UI
                // thread; ConfigureAwait(false) keeps the continuation off it.
                await RunOnUIThreadAsync(() =>
                {
                    Plotter.InvalidatePlot(true);
                    CurrentLogValue = new LogValueViewModel(DateTime.Now, data, current);
                }).ConfigureAwait(false);
            }
            catch (Exception)
            {
                // Any exception is handled like a null result: while connected it is a failed
                // read, otherwise the user is alerted and sent back.
                if (m_ConnectionService.IsConnected)
                {
                    DeviceStatus = "Last read failed";
                    return;
                }
                else
                {
                    DeviceStatus = "Disconnected.";

                    await m_DialogService.AlertAsync("Connection Lost. Please exit Monitor View and try again!", null);

                    m_ConnectionService.CloseAll();

                    await RunOnUIThreadAsync(() => GoBack()).ConfigureAwait(false);
                }
            }
            finally
            {
                // Clearing the source lets the next tick start a read.
                m_CancellationTokenSource = null;
            }
        }

        /// <summary>
        /// Used as the Timer due time in milliseconds and read from settings on every re-arm, so a
        /// changed sampling interval applies from the next tick.
        /// </summary>
        private int MonitoringInterval
        {
            get { return m_SettingsService.SamplingInterval.Interval; }
        }

        private string MonitoringIntervalTitle
        {
            get { return m_SettingsService.SamplingInterval.Description; }
        }

        /// <summary>
        /// Picks font sizes and heights for the numeric view from orientation and MaxDataLength.
        /// Landscape breaks at 4 and 7 characters and portrait at 4 and 6, with longer text getting
        /// smaller fonts; a portrait length of 5 gives data font 100 and height 280.
        /// </summary>
        private void UpdateNumericDimensions()
        {
            int maxLength = MaxDataLength;

            if (IsLandscape)
            {
                if(maxLength <= 4)
                {
                    // TextScaling multiplies every size and the cast truncates, so at 1.0 the
                    // figures apply exactly as written.
                    CurrentDataFontSize = (int)(150 * TextScaling);
                    CurrentDataHeightRequest = (int)(200 * TextScaling);
                    CurrentStatsFontSize = (int)(20 * TextScaling);
                    CurrentStatsHeightRequest = (int)(70 * TextScaling);
                }
                else if (maxLength <= 7)
                {
                    CurrentDataFontSize = (int)(120 * TextScaling);
                    CurrentDataHeightRequest = (int)(200 * TextScaling);
                    CurrentStatsFontSize = (int)(20 * TextScaling);
                    CurrentStatsHeightRequest = (int)(60 * TextScaling);
                }
                else
                {
                    CurrentDataFontSize = (int)(120 * TextScaling);
                    CurrentDataHeightRequest = (int)(200 * TextScaling);
                    CurrentStatsFontSize = (int)(20 * TextScaling);
                    CurrentStatsHeightRequest = (int)(50 * TextScaling);
                }
            }
            else
            {
                if(maxLength <= 4)
                {
                    CurrentDataFontSize = (int)(120 * TextScaling);
                    CurrentDataHeightRequest = (int)(300 * TextScaling);
                    CurrentStatsFontSize = (int)(20 * TextScaling);
                    CurrentStatsHeightRequest = (int)(30 * TextScaling);
                }
                else if(maxLength <= 6)
                {
                    CurrentDataFontSize = (int)(100 * TextScaling);
                    CurrentDataHeightRequest = (int)(280 * TextScaling);
                    CurrentStatsFontSize = (int)(15 * TextScaling);
                    CurrentStatsHeightRequest = (int)(30 * TextScaling);
                }
                else
                {
                    CurrentDataFontSize = (int)(80 * TextScaling);
                    CurrentDataHeightRequest = (int)(260 * TextScaling);
                    CurrentStatsFontSize = (int)(15 * TextScaling);
                    CurrentStatsHeightRequest = (int)(30 * TextScaling);
                }
            }
        }

        /// <summary>
        /// Drops the oldest point once the series holds more than LogBufferSize points. From 601
        /// points on, each new point evicts one and the count stays at 601.
        /// </summary>
        private void AddPointToSeries(double temperature)
        {
            if(m_PlotSeries.Points.Count > LogBufferSize)
            {
                m_PlotSeries.Points.RemoveAt(0);
            }
            m_PlotSeries.Points.Add(new DataPoint(m_XVal, temperature));
        }

        /// <summary>
        /// Each record stores the logging time, the converted temperature, the status and a current
        /// always labelled mA. The lock pairs with the one in LogToCsv, which copies the list while
        /// timer ticks keep adding.
        /// </summary>
        private void AddPointToMemoryLog(double temperature, TemperatureUnit temperatureUnit, double? current, string deviceStatus)
        {
            lock (m_LogData)
            {
                m_LogData.Add(new LogDataRecord()
                {
                    LogTime = DateTime.Now,
                    LogTemperature = temperature,
                    LogTemperatureUnit = temperatureUnit,
                    LogCurrent = current,
                    LogCurrentUnit = new Unit("mA"),
                    DeviceStatus = deviceStatus
                });
            }
        }

        #endregion

        #region PageViewModelBase

        /// <summary>
        /// Takes the transmitter, connection service and fake-data flag from the navigation
        /// arguments and builds the plot. ReadValuesAsync relies on every one of these fields being
        /// set.
        /// </summary>
        protected override async void Activate(PageInfo pageInfo)
        {
            var arguments = pageInfo.GetArguments<MonitoringViewModelArguments>();
            m_TransmitterViewModel = arguments.TransmitterViewModel;
            m_ConnectionService = arguments.ConnectionService;
            m_UseFakeData = arguments.UseFakeData;

            // A null connection service or any non-Bluetooth connection type shows the NFC icon.
            ConnectionIcon = m_ConnectionService?.ConnectionType == ConnectionType.Bluetooth ? IconFonts.BluetoothIcon : IconFonts.NfcIcon;

            var pm = new PlotModel();
            pm.Series.Add(m_PlotSeries);

            m_XAxis.Position = AxisPosition.Bottom;
            m_XAxis.Title = $"Samples ({MonitoringIntervalTitle})";
            pm.Axes.Add(m_XAxis);

            // The Y bounds are the transmitter range converted into its unit. Setting Minimum and
            // Maximum equal to the absolute limits opens the view on the full range and stops
            // panning or zooming past it.
            m_YAxis.AbsoluteMinimum = m_TransmitterViewModel.SensorType.ConvertToUnit(m_TransmitterViewModel.Transmitter.RangeLower, m_TransmitterViewModel.Transmitter.Unit);
            m_YAxis.Minimum = m_YAxis.AbsoluteMinimum;
            m_YAxis.AbsoluteMaximum = m_TransmitterViewModel.SensorType.ConvertToUnit(m_TransmitterViewModel.Transmitter.RangeUpper, m_TransmitterViewModel.Transmitter.Unit);
            m_YAxis.Maximum = m_YAxis.AbsoluteMaximum;
            m_YAxis.Title = m_TransmitterViewModel.SensorType.UnitDisplayName(m_TransmitterViewModel.Transmitter.Unit);
            pm.Axes.Add(m_YAxis);

            Plotter = pm;

            // The sizes depend on the Y axis range and the unit name, so they are computed only
            // after the axis is set up.
            UpdateNumericDimensions();

            // The tip appears only until the settings flag is set, and the flag is saved only
            // after the user dismisses the alert.
            if(!m_SettingsService.HasShownMonitoringInfo)
            {
                /* Hack: Since layout dimensions are not known at this time, we just let the users know of this and leave it be */
                await m_DialogService.AlertAsync("Rotate to landscape to see a numeric display!", "Tip");
                m_SettingsService.HasShownMonitoringInfo = true;
            }
        }

        protected override void NavigatedTo(PageNavigationMode navigationMode)
        {
            // Unspecified orientation lets the page rotate while monitoring; NavigatingFrom locks
            // it back to portrait.
            AppControlService.Instance.AppOrientation = AppOrientation.Unspecified;

            if (m_ConnectionService != null)
            {
                m_ConnectionService.ConnectionChanged += OnConnectionChanged;
            }

            // After returning from settings or simulation, the series, log, statistics and X counter
            // restart from zero, and the axis title picks up a possibly changed sampling interval.
            if (navigationMode == PageNavigationMode.Back)
            {
                /* On returning to the page, we make sure to reset old data */
                m_PlotSeries.Points.Clear();
                m_LogData.Clear();
                m_StatsCollector = new StatsCollector();
                m_XVal = 0;
                m_XAxis.Title = $"Samples ({MonitoringIntervalTitle})";
            }

            // Monitoring restarts on every arrival, forward or back, after the optional reset
            // above.
            StartMonitoring();

            base.NavigatedTo(navigationMode);
        }

        private void OnConnectionChanged(object sender, EventArgs e)
        {
        }

        protected override void NavigatingFrom(PageNavigationMode navigationMode)
        {
            AppControlService.Instance.AppOrientation = AppOrientation.Portrait;

            if (m_ConnectionService != null)
            {
                m_ConnectionService.ConnectionChanged -= OnConnectionChanged;
            }

            StopMonitoring();

            // Bluetooth connections are set to disconnect on sleep once the page is left.
            if(m_ConnectionService is IBluetoothConnectionService)
            {
                (m_ConnectionService as IBluetoothConnectionService).ShouldDisconnectOnSleep = true;
            }

            base.NavigatingFrom(navigationMode);
        }

        /// <summary>
        /// Disposing and nulling the timer turns the pending Change after an in-flight read into a
        /// no-op. Cancelling the source signals that read's token.
        /// </summary>
        private void StopMonitoring()
        {
            m_MonitoringTimer?.Dispose();
            m_MonitoringTimer = null;
            m_CancellationTokenSource?.Cancel();
            m_CancellationTokenSource = null;
        }

        #endregion

        #region private members

        /// <summary>
        /// Converts the raw value into the transmitter unit and formats it with DataPrecision
        /// decimals.
        /// </summary>
        private string FormatData(double data)
        {
            return m_TransmitterViewModel.SensorType.ConvertToUnit(data, m_TransmitterViewModel.Transmitter.Unit).ToString($"F{DataPrecision}");
        }

        /// <summary>
        /// Decimals shrink as the range grows: a largest magnitude below 200 gives 2, below 2000
        /// gives 1, otherwise 0, and a negative minimum takes one away. A range of -50 to 150 gives
        /// 2 - 1 = 1.
        /// </summary>
        private int DataPrecision
        {
            get
            {
                double maxData = Math.Ceiling(Math.Max(Math.Abs(m_YAxis.Minimum), Math.Abs(m_YAxis.Maximum)));
                bool hasNegativeSymbol = Math.Round(m_YAxis.Minimum) < 0;

                int dataDigits = 0;
                if(maxData < 200)
                {
                    dataDigits = 2;
                }
                else if(maxData < 2000)
                {
                    dataDigits = 1;
                }

                if(hasNegativeSymbol)
                {
                    dataDigits = Math.Max(0, dataDigits - 1);
                }

                return dataDigits;
            }
        }

        private string UnitDisplayName
        {
            get { return m_TransmitterViewModel.SensorType.UnitDisplayName(m_TransmitterViewModel.Transmitter.Unit); }
        }

        /// <summary>
        /// Estimates the display width as sign, decimals, integer digits of the largest magnitude
        /// and unit name; the decimal point is not counted. A range of -50 to 150 with a
        /// two-character unit gives 1 + 1 + 3 + 2 = 7.
        /// </summary>
        private int MaxDataLength
        {
            get
            {
                int maxLength = 0;

                if(Math.Round(m_YAxis.Minimum) < 0)
                {
                    maxLength += 1;
                }
                maxLength += DataPrecision;

                double maxData = Math.Ceiling(Math.Max(Math.Abs(m_YAxis.Minimum), Math.Abs(m_YAxis.Maximum)));
                maxLength += ((int)maxData).ToString().Length;

                maxLength += UnitDisplayName.Length;

                return maxLength;
            }
        }

        /// <summary>
        /// The three decimals here are fixed and do not follow DataPrecision.
        /// </summary>
        private string FormatLoopCurrent(double? loopCurrent)
        {
            if(loopCurrent == null)
            {
                return "";
            }

            return $"{loopCurrent.Value:F3} mA";
        }

        #endregion

        #region private members

        /// <summary>
        /// Lifetime of each read's token source before it cancels itself.
        /// </summary>
        private readonly TimeSpan ReadTimeout = TimeSpan.FromSeconds(20);
        private readonly ISettingsService m_SettingsService;
        private readonly IDialogService m_DialogService;
        private readonly IMessageService m_MessageService;

        /// <summary>
        /// Caps the plotted points and the X pan window. The memory log is not bounded by it and is
        /// cleared only on back navigation.
        /// </summary>
        private const int LogBufferSize = 600;
        private IList<LogDataRecord> m_LogData;

        private LogValueViewModel m_CurrentLogValue;

        private readonly double TextScaling = 1.0;   /* Hack increase this value to increase text size of numeric view */

        private TransmitterViewModel m_TransmitterViewModel;

        private IConnectionService m_ConnectionService;

        private bool m_UseFakeData = false;

        private const double ScaleMarginValue = 10;

        private PlotModel m_Plotter;
        private bool m_IsLandscape;

        /// <summary>
        /// X coordinate of the next sample, advanced once per plotted reading.
        /// </summary>
        private int m_XVal = 0;

        /// <summary>
        /// Non-null only while a read is running.
        /// </summary>
        private CancellationTokenSource m_CancellationTokenSource;
        /// <summary>
        /// One-shot timer that is re-armed after each read; it is null when monitoring is stopped.
        /// </summary>
        private Timer m_MonitoringTimer;

        private MonitoringType m_MonitoringType;

        private LineSeries m_PlotSeries = new LineSeries();
        private LinearAxis m_XAxis = new LinearAxis();
        private LinearAxis m_YAxis = new LinearAxis();

        /// <summary>
        /// Replaced with a fresh collector on back navigation to drop old statistics.
        /// </summary>
        private StatsCollector m_StatsCollector = new StatsCollector();

        private string m_DeviceStatus;
        private string m_ConnectionIcon;

        private int m_CurrentDataFontSize = 10;
        private int m_CurrentDataHeightRequest = 10;
        private int m_CurrentStatsFontSize = 10;
        private int m_CurrentStatsHeightRequest = 10;

        #endregion
    }
}
