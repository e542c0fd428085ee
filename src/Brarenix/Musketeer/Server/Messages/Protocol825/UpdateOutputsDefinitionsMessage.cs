/*
 * Builds the I/O configuration update: a 23-byte payload indexed by 1-based output number, holding
 * 0xAA for normally closed or polarity set and 0x55 otherwise.
 */
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    internal sealed class UpdateOutputsDefinitionsMessage : BaseAc825ProtocolMessage
    {
        public UpdateOutputsDefinitionsMessage(int id, int netid, int pnlid, InOutInfo[] outs, DoorInfo[] doors) : base(id, netid, pnlid)
        {
            Command = AC215Commands.UPDATE_CONFIGURATION_IO_CONFIGURATION;
            ExpectedResponse = AC215Commands.ACK;
            Data = new byte[23];

            foreach (InOutInfo o in outs)
            {
                Data[o.IdInOut - 1] = (byte)(o.bIsNormallyClosed ? 0xAA : 0x55);
            }
            // Doors are written after outputs, so a door that shares an output number overwrites
            // that entry. Numbers outside 1-23 throw IndexOutOfRangeException, and unlisted
            // positions stay zero.
            foreach (DoorInfo d in doors)
            {
                Data[d.IdOutput - 1] = (byte)(d.bPolarity ? 0xAA : 0x55);
            }
        }
    }
}
