// Extensions for the Bluetooth path: WithTimeout for the command writes and
// GetAddress, the device's key in the list of scanned devices.
using System;
using System.Linq;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;

namespace MineTra.Utilities
{
    public static class TaskTimeoutExtensions
    {
        /// <summary>
        /// The task's result, or a TimeoutException once timeout has passed.
        /// </summary>
        public static Task<T> WithTimeout<T>(this Task<T> task, TimeSpan timeout)
        {
            return task.WaitAsync(timeout);
        }
    }
}

namespace MineTra.Extensions
{
    public static class DeviceExtensions
    {
        /// <summary>
        /// The device's address, e.g. "00:80:E1:26:0A:5B", from the last six bytes of its id.
        /// </summary>
        public static string GetAddress(this IDevice device)
        {
            return string.Join(":", device.Id.ToByteArray().Skip(10).Select(value => value.ToString("X2")));
        }
    }
}
