/*
 * Builds an init-data command that carries an index and a value in a fixed-size payload and
 * expects no response command.
 */
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Server.Messages.Protocol825;

namespace App.Access.Init
{
    internal sealed class InitMessage : BaseAc825ProtocolMessage
    {
        public InitMessage(int networkId, int panelId, int nodeId, int index, byte value) : base(networkId, panelId, nodeId)
        {
            Initialize(networkId, panelId, nodeId, index, value);
        }

        private void Initialize(int networkId, int panelId, int nodeId, int index, byte value)
        {
            Command = AC215Commands.InitData;
            ExpectedResponse = AC215Commands.None;
            // The payload is always 132 bytes. Only the first two bytes are set, so the rest stay
            // zero, and an index above 255 keeps only its low byte.
            Data = new byte[132];
            Data[0] = (byte)index;
            Data[1] = value;
        }
    }
}
