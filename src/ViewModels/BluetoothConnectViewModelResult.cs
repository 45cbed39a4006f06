/*
 * Outcome of a Bluetooth operation; SimulationFailed has the same value as Failure.
 */
namespace MineTra.ViewModels
{
    public enum BluetoothConnectViewModelResult
    {
        Success,
        Failure,
        ConnectionLost,
        SimulationFailed = Failure
    }
}
