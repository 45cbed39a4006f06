/*
 * Keeps user preferences in Plugin.Settings key/value storage, and each property uses its own name
 * as the key, with a fallback default. The constructor fixes the connection types on offer, based
 * on which connection services the provider supplies, and builds the list of sampling intervals.
 * The sampling interval is stored as an index into that list. The temperature unit is cached after
 * its first read, and Password is held only in memory. Reads swallow storage errors and return the
 * fallback, but writes let errors through.
 */
using System.Collections.Generic;
using System.Linq;
using Minetra.Util.Shared;
using Okra.Core;
using Okra.Services;
using Plugin.Settings.Abstractions;
using MineTra.Utilities;
using MineTra.ViewModels;
using System.Composition;

namespace MineTra.Services
{
    /// <inheritdoc cref="ISettingsService" />
    [Shared]
    [Export(typeof(ISettingsService))]
    public sealed class SettingsService : NotifyPropertyChangedBase, ISettingsService
    {
        #region Private Properties

        /// <summary>
        /// Null until the first get or set. The getter then builds it from the stored display name
        /// and reuses it.
        /// </summary>
        private TemperatureUnitViewModel m_CurrentTemperatureUnit;

        /// <summary>
        /// An expression property, so CrossSettings.Current is fetched on every access.
        /// </summary>
        private static ISettings AppSettings => Plugin.Settings.CrossSettings.Current;

        /// <summary>
        /// Length passed to Truncate whenever UserSign is set.
        /// </summary>
        private readonly  int MaxUserSignLength = 8;

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsService"/> class.
        /// </summary>
        /// <param name="connectionServiceProvider"></param>
        [ImportingConstructor]
        public SettingsService(IConnectionServiceProvider connectionServiceProvider)
        {
            // When both are present, Bluetooth comes before Nfc. A null service leaves its type
            // out, so the array can be empty.
            var supportedConnectionTypesList = new List<ConnectionType>();

            if (connectionServiceProvider.BluetoothConnectionService != null)
            {
                supportedConnectionTypesList.Add(ConnectionType.Bluetooth);
            }

            if (connectionServiceProvider.NfcConnectionService != null)
            {
                supportedConnectionTypesList.Add(ConnectionType.Nfc);
            }

            SupportedConnectionTypes = supportedConnectionTypesList.ToArray();

            // Intervals are in milliseconds. A stored setting holds a position in this array, so
            // reordering or inserting entries changes what saved values mean. For example, a
            // stored 3 reads back as "15 seconds", which is 15000 ms.
            SupportedSamplingIntervals = new[]
            {
                new SamplingInterval("Fastest", 1000),
                new SamplingInterval("5 seconds", 1000 * 5),
                new SamplingInterval("10 seconds", 1000 * 10),
                new SamplingInterval("15 seconds", 1000 * 15),
                new SamplingInterval("30 seconds", 1000 * 30),
                new SamplingInterval("1 minute", 1000 * 60),
                new SamplingInterval("5 minutes", 1000 * 60 * 5),
                new SamplingInterval("15 minutes", 1000 * 60 * 15)
            };
        }

        #endregion

        #region IsAccepted Methods

        /// <inheritdoc cref="ISettingsService.IsLicenseAccepted" />
        public bool IsLicenseAccepted(string key)
        {
            // Only the key accepted last counts, so a different key has to be accepted again.
            var result = GetValue("LicenseAccepted", "") == key;

            return result;
        }

        /// <inheritdoc cref="ISettingsService.LicenseAccept" />
        public void LicenseAccept(string key)
        {
            // Overwrites any key accepted earlier.
            this.SetValue("LicenseAccepted", key);
        }

        #endregion

        #region Properties

        public bool IsFirstAppLaunch
        {
            // True until something stores false.
            get => GetValue(nameof(this.IsFirstAppLaunch), true);
            set => SetValue(nameof(this.IsFirstAppLaunch), value);
        }


        public string ConnectedDevice
        {
            get => GetValue(nameof(this.ConnectedDevice), string.Empty);
            set => SetValue(nameof(this.ConnectedDevice), value);
        }

        /// <inheritdoc cref="ISettingsService.UserSign" />
        public string UserSign
        {
            get => GetValue(nameof(this.UserSign), string.Empty);
            set => SetValue(nameof(this.UserSign), value.Truncate(MaxUserSignLength));
        }

        /// <inheritdoc cref="ISettingsService.CurrentTemperatureUnit" />
        public TemperatureUnitViewModel CurrentTemperatureUnit
        {
            get
            {
                if (m_CurrentTemperatureUnit == null)
                {
                    // Falls back to "°C" when no unit has been stored.
                    var displayName = GetValue(nameof(this.CurrentTemperatureUnit), "°C");
                    m_CurrentTemperatureUnit = new TemperatureUnitViewModel(displayName);
                }

                return m_CurrentTemperatureUnit;
            }

            set
            {
                m_CurrentTemperatureUnit = value;
                SetValue(nameof(this.CurrentTemperatureUnit), m_CurrentTemperatureUnit.DisplayName);
            }
        }

        /// <inheritdoc cref="ISettingsService.ConnectionType" />
        public ConnectionType ConnectionType
        {
            get
            {
                // Falls back to Nfc when nothing is stored, even if Nfc is not in
                // SupportedConnectionTypes.
                return GetValue(nameof(this.ConnectionType), ConnectionType.Nfc);
            }

            set
            {
                SetValue(nameof(this.ConnectionType), value);
                // Only this setter raises PropertyChanged. Changes to the other settings are not
                // announced.
                OnPropertyChanged(nameof(this.ConnectionType));
            }
        }

        /// <inheritdoc cref="ISettingsService.SamplingInterval" />
        public SamplingInterval SamplingInterval
        {
            get
            {
                var maxValue = SupportedSamplingIntervals.Length;
                // A stored index past the end falls back to 0. With 8 entries, a stored 9 gives 9
                // >= 8, so the index becomes 0 and the result is "Fastest" (1000 ms).
                var intValue = GetValue(nameof(this.SamplingInterval), 0);

                //Maybe the number of items has changed (as we changed in V1.8.3)
                if (intValue >= maxValue)
                {
                    intValue = 0;
                }

                return this.SupportedSamplingIntervals[intValue];
            }
            set
            {
                // Matches on Interval alone, so a SamplingInterval with any name and 30000 ms is
                // stored as index 4.
                var intValue = this.SupportedSamplingIntervals.ToList().FindIndex(i => i.Interval == value.Interval);
                if (intValue == -1)
                {
                    // Any interval not in the list is refused, for example 2000 ms.
                    throw new System.IndexOutOfRangeException("Interval not supported");
                }

                SetValue(nameof(this.SamplingInterval), intValue);
            }
        }

        /// <inheritdoc cref="ISettingsService.HasShownMonitoringInfo" />
        public bool HasShownMonitoringInfo
        {
            // False until something stores true.
            get => GetValue(nameof(this.HasShownMonitoringInfo), false);
            set => SetValue(nameof(this.HasShownMonitoringInfo), value);
        }

        
        /// <inheritdoc cref="ISettingsService.Password" />
        public string Password { get; set; }

        #endregion

        #region ISettingsService Implementation
        /// <inheritdoc cref= "ISettingsService.SupportedConnectionTypes" />
        public ConnectionType[] SupportedConnectionTypes { get; private set; }

        /// <inheritdoc cref= "ISettingsService.SupportedSamplingIntervals" />
        public SamplingInterval[] SupportedSamplingIntervals { get; private set; }
        #endregion

        #region Private Methods

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key">The key.</param>
        /// <param name="fallbackValue">The fallback value.</param>
        /// <returns></returns>
        private T GetValue<T>(string key, T fallbackValue)
        {
            try
            {
                // Any exception from the settings store is swallowed, and the fallback below is
                // returned instead.
                return AppSettings.GetValueOrDefault(key, fallbackValue);
            }
            catch (System.Exception)
            {
            }

            return fallbackValue;
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        private void SetValue<T>(string key, T value)
        {
            // No try here, so a storage failure reaches the caller of the property setter.
            AppSettings.AddOrUpdateValue(key, value);
        }
        #endregion
    }
}
