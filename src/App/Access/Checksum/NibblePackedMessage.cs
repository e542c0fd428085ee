/*
 * Packs two nibbles into Data[0] as low + high × 16 (low 5, high 3 gives 53), then builds the
 * message.
 */
using Brarenix.Musketeer.Server.Messages.Protocol825;

namespace App.Access.Checksum
{
    internal sealed partial class NibblePackedMessage : BaseAc825ProtocolMessage
    {
        public override byte[] GetMessage(byte sequence)
        {
            Data[0] = (byte)((int)GetLowNibble() + (int)GetHighNibble() * 16);
            return base.GetMessage(sequence);
        }
    }
}
