namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    /// <summary>
    /// Asks the panel to upload its stored records from an index: Data is the index, two bytes
    /// with the high byte first; -1 (FF FF) asks for everything from the start.
    /// </summary>
    public sealed class GetFullUploadMessage : BaseAc825ProtocolMessage
    {
        public GetFullUploadMessage(int id, int netid, int from, int pnlid) : base(id, netid, pnlid)
        {
            Command = AC215Commands.FULL_UPLOAD;
            ExpectedResponse = AC215Commands.KEEPALIVE;
            Data = new[] { (byte)((from >> 8) & 255), (byte)(from & 255) };
        }
    }
}
