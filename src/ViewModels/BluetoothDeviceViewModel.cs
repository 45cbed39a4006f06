/*
 * Wraps a BLE device for display and tracks whether it is the connected one, raising a change
 * notification through the base class.
 */
using MineTra.Data;

namespace MineTra.ViewModels
{
    public class BluetoothDeviceViewModel : NotifyPropertyChangedViewModelBase
    {
        private bool m_IsConnectedDevice;

        public BluetoothDeviceViewModel(BleDeviceBase device)
        {
            Device = device;
        }

        public BleDeviceBase Device { get; private set; }

        public bool? IsConnectedDevice
        {
            get => m_IsConnectedDevice;

            // A null assignment is stored as false, so the getter never returns null even though
            // the property type is nullable.
            set => SetProperty(ref m_IsConnectedDevice, value ?? false);
        }
    }
}
