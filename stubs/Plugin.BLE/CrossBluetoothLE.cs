// Stand-in for Plugin.BLE's CrossBluetoothLE (Plugin.BLE library): the entry point to the phone's Bluetooth LE radio.
// The simulated radio of Plugin.BLE.Android, which finds the peripherals of MineTra.Stubs.Phone.
using Plugin.BLE.Abstractions.Contracts;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        private static IBluetoothLE m_Current;

        public static IBluetoothLE Current
        {
            get => m_Current ?? (m_Current = new Plugin.BLE.Android.BluetoothLE());
        }
    }
}
