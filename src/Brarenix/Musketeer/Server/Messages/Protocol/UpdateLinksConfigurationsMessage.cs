/*
 * Builds a link table command for one source and group, with an eight-byte block for each enabled
 * link placed by its priority.
 */
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    internal sealed class UpdateLinksConfigurationsMessage : BaseAcProtocolMessage
    {
        public UpdateLinksConfigurationsMessage(int id, int netid, int pnlid, LinksPanelInfo[] infos, byte source, byte grpid)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.AC215_MSGcmd_set_links;
            ExpectedResponse = AC215Commands.AC215_MSGcmd_panel_conf_rep;

            Infos = infos.Cast<BaseEntityInfo>().ToArray();

            Data = new byte[72];
            Data[0] = source;
            Data[1] = grpid;

            foreach (LinksPanelInfo t in infos.Where(t => t.bEnabled))
            {
                // Priority p starts at byte p × 8, so priority 1 uses bytes 8–15 and priority 8
                // reaches the last byte, 71.
                int k = (t.iPriority << 3);
                Data[k] = (byte)t.eEvent;

                // Destination type, destination and operation are written only for non-global
                // outputs or the APB operation; otherwise they stay zero.
                if (!t.bGlobalOutput || t.eOperation == eOperationLink.APB)
                {
                    Data[k + 1] = (byte)t.eDestinationType;
                    Data[k + 2] = t.wDestination;
                    Data[k + 3] = (byte)t.eOperation;
                }

                Data[k + 4] = (byte)(t.IdTimeZone - 1);
                Data[k + 5] = (byte)(t.bAlarm ? 0x1 : 0x0);

                // The destination type is compared with the CtrlPTZ value as integers. A match
                // sends the preset in byte 7; otherwise a nonzero destination sends the time as
                // minute and second.
                if ((int)t.eDestinationType == (int)eOperationLink.CtrlPTZ)
                    Data[k + 7] = t.wPTZPresetPozition;
                else if (t.wDestination > 0)
                {
                    Data[k + 6] = (byte)t.dtTime.Minute;
                    Data[k + 7] = (byte)t.dtTime.Second;
                }
            }
        }
    }
}
