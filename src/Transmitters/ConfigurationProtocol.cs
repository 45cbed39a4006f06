/*
 * Holds read-only data: key/value fields grouped under a title and date for a configuration
 * record, and an NFC read result that pairs a configuration with a currency flag.
 */
namespace MineTra.Transmitters
{
    public class ConfigurationProtocolField
    {
        public ConfigurationProtocolField(string key, string value)
        {
            Key = key;
            // A null value becomes an empty string, but a null key is kept as null.
            Value = value ?? "";
        }

        public string Key { get; }

        public string Value { get; }
    }

    public class ConfigurationProtocol
    {
        public ConfigurationProtocol(string title, string date, ConfigurationProtocolField[] fields)
        {
            Title = title;
            Date = date;
            // The array reference is stored as given.
            Fields = fields;
        }

        public ConfigurationProtocolField[] Fields { get; }

        public string Title { get; }

        public string Date { get; }
    }

    public class NfcReadConfigurationResult
    {
        public NfcReadConfigurationResult(INfcTransmitterConfiguration configuration, bool isDataCurrent)
        {
            Configuration = configuration;
            IsDataCurrent = isDataCurrent;
        }

        /// <summary>
        /// Both properties are set only in the constructor.
        /// </summary>
        public INfcTransmitterConfiguration Configuration { get; private set; }

        public bool IsDataCurrent { get; private set; }
    }
}
