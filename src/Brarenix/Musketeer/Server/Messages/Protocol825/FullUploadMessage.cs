using System;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    /// <summary>
    /// Data[0] holds the day plus the year offset's upper bits shifted left by 1; Data[1] holds the year
    /// offset's low three bits plus the month shifted left by 3. The other three bytes stay zero.
    /// </summary>
    internal sealed class FullUploadMessage : BaseAc825ProtocolMessage
    {
        public FullUploadMessage(int id, int netid, DateTime dt, int pnlid) : base(id, netid, pnlid)
        {
            Command = AC215Commands.FULL_UPLOAD;
            ExpectedResponse = AC215Commands.KEEPALIVE;
            Data = new byte[5];
            Data[0] = (byte)(((dt.Year - 2000 & 0x08 + 0x10 + 0x20) << 1) + dt.Day);
            Data[1] = (byte)(((dt.Year - 2000 & (0x01 + 0x02 + 0x04)) + (dt.Month << 3)));
        }
    }
}
