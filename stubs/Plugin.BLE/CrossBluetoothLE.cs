// Stand-in for Plugin.BLE's CrossBluetoothLE (Plugin.BLE library): the entry point to the phone's Bluetooth LE radio.
// By default the simulated radio of Plugin.BLE.Android, which finds the peripherals of MineTra.Stubs.Phone; a Host
// may set another before the app first reads it.
using Plugin.BLE.Abstractions.Contracts;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        private static IBluetoothLE m_Current;

        public static IBluetoothLE Current
        {
            get => m_Current ?? (m_Current = new Plugin.BLE.Android.BluetoothLE());
            set => m_Current = value;
        }
    }
}
