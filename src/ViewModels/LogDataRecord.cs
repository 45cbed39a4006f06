/*
 * Holds one logged reading: its time, temperature with unit, an optional current with its unit,
 * and a device status text; every property is freely settable.
 */
using System;
using MineTra.Utilities;

namespace MineTra.ViewModels
{
    public class LogDataRecord
    {
        public DateTime LogTime
        {
            get;
            set;
        }

        public Double LogTemperature
        {
            get;
            set;
        }

        public TemperatureUnit LogTemperatureUnit
        {
            get;
            set;
        }

        public Double? LogCurrent
        {
            get;
            set;
        }

        public Unit LogCurrentUnit
        {
            get;
            set;
        }

        public String DeviceStatus
        {
            get;
            set;
        }
    }
}
