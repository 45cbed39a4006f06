/*
 * Holds one monitoring reading: optional numeric values and a status text, all freely settable.
 */
namespace MineTra.Services
{
    public class MonitoringData
    {
        public double? Data { get; set; }

        public string Status { get; set; }

        public double? Current { get; set; }

        public MonitoringData()
        {

        }
    }
}
