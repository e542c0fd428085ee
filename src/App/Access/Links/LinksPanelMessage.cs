/*
 * Builds a set-links-panel command that expects an Ack. It keeps the panel infos as base entities,
 * puts two header bytes in front of an 81-byte payload, and writes the infos starting at offset 8.
 */
using System.Linq;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Shared.ACEntities;

namespace App.Access.Links
{
    internal sealed class LinksPanelMessage : BaseAc825ProtocolMessage
    {
        public LinksPanelMessage(int networkId, int panelId, int nodeId, LinksPanelInfo[] infos, byte firstByte, byte secondByte) : base(networkId, panelId, nodeId)
        {
            Command = AC215Commands.SetLinksPanel;
            ExpectedResponse = AC215Commands.Ack;
            // Cast throws ArgumentNullException when infos is null, before any payload is
            // allocated.
            Infos = infos.Cast<BaseEntityInfo>().ToArray();
            Data = new byte[81];
            Data[0] = firstByte;
            Data[1] = secondByte;
            WriteInfos(infos, 8);
        }
    }
}
