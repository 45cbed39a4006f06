/*
 * Returns the generic command interface for any manufactureId, passing the value through
 * unchanged, even when it is null.
 */
namespace MineTra.Transmitters
{
    public static class BluetoothCommandInterfaceFactory
    {
        public static BluetoothCommandInterface Create(string manufactureId = null)
        {
            return new BluetoothCommandInterfaceGeneric(manufactureId);
        }
    }
}
