/*
 * Keeps a static array of the eight single-bit byte masks, from bit 0 up to bit 7.
 */
using Brarenix.Musketeer.Server.Messages.Protocol825;

namespace App.Access.Bitmask
{
    internal sealed class BitMaskMessage : BaseAc825ProtocolMessage
    {
        private static readonly byte[] bitMasks;

        static BitMaskMessage()
        {
            bitMasks = new byte[] { 1, 2, 4, 8, 16, 32, 64, 128 };
        }
    }
}
