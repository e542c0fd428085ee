namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// The operation sent for each input of a manual input message, one byte each. The client's
    /// operation number is sent as it is; 0 leaves the input unchanged.
    /// </summary>
    internal enum InputOperation : byte
    {
        NoChange = 0
    }

    /// <summary>
    /// The operation sent for each output of a manual output message. The client's operation
    /// number is sent as it is; 0 leaves the output unchanged.
    /// </summary>
    public enum OutputOperationType : byte
    {
        NoChange = 0
    }

    /// <summary>
    /// The operation sent for each reader of a manual reader message. The client's operation
    /// number is sent as it is; 0 returns the reader to normal activity.
    /// </summary>
    internal enum ReaderOperation : byte
    {
        NormalActivity = 0
    }
}
