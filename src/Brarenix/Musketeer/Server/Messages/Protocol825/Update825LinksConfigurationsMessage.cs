/*
 * Builds the link-update command: it sets the command and reply code, keeps the links as the
 * message's entities, and sizes an 81-byte payload. Bytes 0 and 1 hold the source and group id,
 * and LinksPanelPerSource then adds the link entries.
 */
using Brarenix.Musketeer.Shared.ACEntities;
using System.Linq;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    internal sealed class Update825LinksConfigurationsMessage : BaseAc825ProtocolMessage
    {
        public Update825LinksConfigurationsMessage(int id, int netid, int pnlid, LinksPanelInfo[] infos,
            byte source, byte grpid) :
            base(id, netid, pnlid)
        {
            Command = AC215Commands.UPD_LINKSprt;
            ExpectedResponse = AC215Commands._RPY;
            Infos = infos.Cast<BaseEntityInfo>().ToArray();
            Data = new byte[10 * 8 + 1];
            Data[0] = source;
            Data[1] = grpid;
            LinksPanelPerSource(infos, 8);
        }
    }
}
