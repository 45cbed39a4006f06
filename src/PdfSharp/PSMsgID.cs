namespace PdfSharp
{
    /// <summary>
    /// Messages for log filter. Internal usage for log release.
    /// Do not delete and renumber entries.
    /// </summary>
    internal enum PSMsgID
    {
        /// <summary>
        /// Values follow member position, so only append new entries. Inserting or removing an
        /// entry shifts every later value.
        /// </summary>
        SampleMessage1,

        SampleMessage2,

        /// <summary>
        /// The name must start with '/'.
        /// </summary>
        NameMustStartWithSlash,

        /// <summary>
        /// The document cannot be saved because encription is set, but no user or owner password is specified.
        /// </summary>
        UserOrOwnerPasswordRequired,

        /// <summary>
        /// Unexpected token '{0}'.
        /// </summary>
        UnexpectedToken,

        /// <summary>
        /// Cannot decrypt because unknown encryption filter '{0}'.
        /// </summary>
        UnknownEncryption,
    }
}
