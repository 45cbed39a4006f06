/*
 * The None, Processing and WriteAnother states of the NFC connect view model.
 */
namespace MineTra.ViewModels
{
      
    internal enum NfcConnectViewModelState
    {
        None,

        Processing,
        WriteAnother
    }
}
