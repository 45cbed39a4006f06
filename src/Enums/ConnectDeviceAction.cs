/*
 * Lists the operations that a device connection can be opened to perform.
 */
namespace MineTra.Enums
{
    public enum ConnectDeviceAction
    {
        Read,
        Write,
        Monitoring,
        ResetToDefault,
        ChangePassword,
        ConfigSimulation,
    }
}
