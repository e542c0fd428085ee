/*
 * Builds an input configuration command with one eight-byte block per input, so the 96-byte
 * payload has room for twelve. Each block holds the input function, three function-specific bytes,
 * a fixed 0xFF, and the delay as minute and second.
 */
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    internal sealed class UpdateInputsConfigurationsMessage : BaseAcProtocolMessage
    {
        public UpdateInputsConfigurationsMessage(int id, int netid, int pnlid, InOutInfo[] infos, BasePanelInfo pnl)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.AC215_MSGcmd_set_inp_conf;
            ExpectedResponse = AC215Commands.AC215_MSGcmd_panel_conf_rep;

            Infos = infos.Cast<BaseEntityInfo>().ToArray();

            Data = new byte[96];

            for (int i = 0; i < infos.Length; i++)
            {
                // Input i starts at byte i × 8, so the third input begins at byte 16; byte 1 of
                // each block stays zero.
                int j = i << 3;

                Data[j] = (byte)infos[i].eType;

                // Only these six functions set bytes 2–4, and any other function leaves them zero.
                // Door position takes a different middle byte on a double panel, which is the only
                // use of the panel record.
                switch (infos[i].eType)
                {
                    case eInputFunction.EMRResetButton:
                        Data[j + 2] = 0x7F;
                        Data[j + 3] = 0xFF;
                        Data[j + 4] = 0xFF;
                        break;
                    case eInputFunction.PhysicalTamper:
                        Data[j + 2] = 0x7F;
                        Data[j + 3] = 0xFF;
                        Data[j + 4] = 0xFF;
                        break;
                    case eInputFunction.DownloadKit:
                        Data[j + 2] = 0x64;
                        Data[j + 3] = 0xE2;
                        Data[j + 4] = 0xFF;
                        break;
                    case eInputFunction.DoorPosition:
                        Data[j + 2] = 0x3F;
                        Data[j + 3] = pnl.bDoublePanel ? (byte)0x8C : (byte)0xBD;
                        Data[j + 4] = 0xFF;
                        break;
                    case eInputFunction.Supervised:
                        Data[j + 2] = 0x3F;
                        Data[j + 3] = 0xA7;
                        Data[j + 4] = 0xE7;
                        break;
                    case eInputFunction.TriggeredEvent:
                        Data[j + 2] = 0x3F;
                        Data[j + 3] = 0xA7;
                        Data[j + 4] = 0xE7;
                        break;
                }

                Data[j + 5] = 0xFF;
                Data[j + 6] = (byte)infos[i].dtDelay.Minute;
                Data[j + 7] = (byte)infos[i].dtDelay.Second;
            }
        }
    }
}
