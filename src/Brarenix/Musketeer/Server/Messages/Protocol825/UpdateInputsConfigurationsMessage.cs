/*
 * Encodes the configuration of up to 16 inputs, eight bytes each, with the input preset in the
 * final byte. For each input it writes the function type and three setting bytes chosen by both
 * the function type and whether extension boards are present. It then writes a fourth byte fixed
 * by board presence, and the invalidation delay as minute and second.
 */
using System.Linq;

using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    internal sealed class UpdateInputsConfigurationsMessage : BaseAc825ProtocolMessage
    {
        public UpdateInputsConfigurationsMessage(int id, int netid, int pnlid, InOutInfo[] infos, BasePanelInfo pnl, int preset)
            : base(id, netid, pnlid)
        {
            this.Command = AC215Commands.cmdSetInputsConfigurations;
            this.ExpectedResponse = AC215Commands.rspInputConfigsResult;
            // There are 16 inputs with eight bytes each, then a spare byte and the preset. Input 2
            // starts at offset 8.
            this.Data = new byte[16 * 8 + 2];
            this.Infos = infos.Cast<BaseEntityInfo>().ToArray<BaseEntityInfo>();

            // infos may hold at most 16 entries; a seventeenth starts at offset 128, and its later
            // writes run past the 130-byte array and throw.
            for (int i = 0; i < infos.Length; i++)
            {
                // The fourth input (i = 3) gets j = 24 and fills bytes 24 to 31; byte 1 of each
                // record is never written.
                int j = i << 3;

                this.Data[0 + j] = (byte)(infos[i].eType);//input type

                // Board values not named in this switch leave bytes 2 to 5 zero.
                switch(pnl.wIODOBoardExist)
                {
                    case eACIODOBoardExist.NoExtensionBoards:
                        // Input types outside functions 1 to 6 leave bytes 2 to 4 zero, but byte 5
                        // is still set after the switch.
                        switch (infos[i].eType)
                        {
                            case eInputFunction.InputFunction1:
                            case eInputFunction.InputFunction2:
                                this.Data[2 + j] = 0x54;
                                this.Data[3 + j] = 0xAF;
                                this.Data[4 + j] = 0xAF;
                                break;
                            case eInputFunction.InputFunction3:
                                this.Data[2 + j] = 0x40;
                                this.Data[3 + j] = 0x96;
                                this.Data[4 + j] = 0xAF;
                                break;
                            case eInputFunction.InputFunction4:
                                this.Data[2 + j] = 0x2A;
                                this.Data[3 + j] = 0x7E;
                                this.Data[4 + j] = 0xAF;
                                break;
                            case eInputFunction.InputFunction5:
                            case eInputFunction.InputFunction6:
                                this.Data[2 + j] = 0x2A;
                                this.Data[3 + j] = 0x6F;
                                this.Data[4 + j] = 0x99;
                                break;
                        }
                        this.Data[5 + j] = 0xAF;
                        break;
                    // Any of these five extension board values selects the second table; a board
                    // value must be listed here or in the first case to get non-zero settings.
                    case eACIODOBoardExist.OneSeriesEIO:
                    case eACIODOBoardExist.TwoSeriesEIO:
                    case eACIODOBoardExist.OneSeriesEIO_1SeriesEIO_TypeB:
                    case eACIODOBoardExist.TwoSeriesEIO_TypeB:
                    case eACIODOBoardExist.OneSeriesEIO_1SeriesEIO:
                        switch (infos[i].eType)
                        {
                            case eInputFunction.InputFunction1:
                            case eInputFunction.InputFunction2:
                                this.Data[2 + j] = 0x7F;
                                this.Data[3 + j] = 0xFF;
                                this.Data[4 + j] = 0xFF;
                                break;
                            case eInputFunction.InputFunction3:
                                this.Data[2 + j] = 0x64;
                                this.Data[3 + j] = 0xE2;
                                this.Data[4 + j] = 0xFF;
                                break;
                            case eInputFunction.InputFunction4:
                                this.Data[2 + j] = 0x3F;
                                this.Data[3 + j] = 0x8C;
                                this.Data[4 + j] = 0xFF;
                                break;
                            case eInputFunction.InputFunction5:
                            case eInputFunction.InputFunction6:
                                this.Data[2 + j] = 0x3F;
                                this.Data[3 + j] = 0xA7;
                                this.Data[4 + j] = 0xE7;
                                break;
                        }
                        this.Data[5 + j] = 0xFF;
                        break;
                }
                // Only the minute and second of dtDelay are sent; the hour is dropped.
                this.Data[6 + j] = (byte)infos[i].dtDelay.Minute;//invalidation timer
                this.Data[7 + j] = (byte)infos[i].dtDelay.Second;//invalidation timer
            }

            // Offset 129 is the last byte; offset 128 is left unwritten when infos has 16 or fewer
            // entries.
            this.Data[128 + 1 + 0] = (byte)preset;// input preset
        }
    }
}
