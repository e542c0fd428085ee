/*
 * Requests the panel's firmware details with an empty payload and no CRC, and carries two flags
 * for whoever handles the reply. The override maps the reported board code and hardware code onto
 * the panel info. The board code sets which extra board exists, then the hardware code picks the
 * panel type, in several cases depending on that board. The result is true only when both codes
 * were accepted; an exception is logged and gives false.
 */
using System;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// A class for initiating information on panel
    /// </summary>
    internal sealed class RequestFirmwareMessage : BaseAcProtocolMessage, IRequestFirmwareMessage
    {
        #region "Overrides"

        /// <summary>
        /// Validates the uploaded hardware and board types and sets the panel type accordingly
        /// </summary>
        /// <param name="hard">hard type</param>
        /// <param name="board">board type</param>
        /// <param name="info">basepanel info</param>
        /// <returns>true if data is valid</returns>
        public override bool ValidUploadDataHardware(int hard, int board, BasePanelInfo info)
        {
            bool res;
            bool ret1;
            bool ret2;

            // ret1 tracks the board code and ret2 the hardware code; both start true, so cases
            // that never test them count as valid.
            try
            {
                ret1 = true;
                ret2 = true;

                // Board codes 0, 32, 64 and 128 are cast straight to the board enum; any other
                // value is stored as eACIODOBoardExist_no and fails the board check.
                switch (board)
                {
                    case 0:
                    case 32:
                    case 64:
                    case 128:
                        info.wIODOBoardExist = (eACIODOBoardExist)board;
                        break;

                    default:
                        info.wIODOBoardExist = eACIODOBoardExist.eACIODOBoardExist_no;
                        ret1 = false;
                        break;
                }

                // The board must be resolved before this switch, since several hardware cases read
                // info.wIODOBoardExist.
                switch (hard)
                {
                    // Code 1 also casts info to PanelInfo to clear bAnalog, so info must be a
                    // PanelInfo here; otherwise the cast throws and the catch returns false.
                    case 1:
                        info.wACType = eACType.eApc2Readers;
                        ((PanelInfo)(object)info).bAnalog = false;
                        // The type is assigned either way, but ret2 is true only when no extra
                        // board was reported.
                        ret2 = info.wIODOBoardExist == eACIODOBoardExist.eACIODOBoardExist_no;
                        break;

                    // Code 2 sets the two-relay type and, unlike code 1, leaves bAnalog alone.
                    case 2:
                        info.wACType = eACType.eApc2Relays;
                        ret2 = info.wIODOBoardExist == eACIODOBoardExist.eACIODOBoardExist_no;
                        break;

                    // Codes 3, 7, 19 and 21 leave wACType unchanged and count as valid, as does
                    // any unlisted code through default.
                    case 3:
                        break;

                    // Code 4 picks the four-reader variant from the board; a board value not
                    // listed falls back to the no-board type and fails.
                    case 4:
                        switch (info.wIODOBoardExist)
                        {
                            case eACIODOBoardExist.eACIODOBoardExist_IOBoard:
                                info.wACType = eACType.eApc4Readers_IO;
                                break;

                            case eACIODOBoardExist.eACIODOBoardExist_IODOBoard:
                                info.wACType = eACType.eApc4Readers_IODO;
                                break;

                            case eACIODOBoardExist.eACIODOBoardExist_no:
                                info.wACType = eACType.eApc4Readers_No_IO_DO;
                                break;

                            default:
                                info.wACType = eACType.eApc4Readers_No_IO_DO;
                                ret2 = false;
                                break;
                        }

                        break;

                    // Code 5 mirrors code 4 with the keypad variants.
                    case 5:
                        switch (info.wIODOBoardExist)
                        {
                            case eACIODOBoardExist.eACIODOBoardExist_IOBoard:
                                info.wACType = eACType.eApc4ReadersKeypad_IO;
                                break;

                            case eACIODOBoardExist.eACIODOBoardExist_IODOBoard:
                                info.wACType = eACType.eApc4ReadersKeypad_IODO;
                                break;

                            case eACIODOBoardExist.eACIODOBoardExist_no:
                                info.wACType = eACType.eApc4ReadersKeypad_No_IO_DO;
                                break;

                            default:
                                info.wACType = eACType.eApc4ReadersKeypad_No_IO_DO;
                                ret2 = false;
                                break;
                        }

                        break;


                    // Codes 6 and 22 accept the IO2 board rather than the IO board, so an IO board
                    // there falls to default and fails.
                    case 6:
                        switch (info.wIODOBoardExist)
                        {
                            case eACIODOBoardExist.eACIODOBoardExist_IO2Board:
                                info.wACType = eACType.eApc2ReadersKeypad_IO2;
                                break;

                            case eACIODOBoardExist.eACIODOBoardExist_IODOBoard:
                                info.wACType = eACType.eApc2ReadersKeypad_IODO;
                                break;

                            case eACIODOBoardExist.eACIODOBoardExist_no:
                                info.wACType = eACType.eApc2ReadersKeypad_No_IO_DO;
                                break;

                            default:
                                info.wACType = eACType.eApc2ReadersKeypad_No_IO_DO;
                                ret2 = false;
                                break;
                        }

                        break;

                    case 7:
                        break;

                    // Codes 8 and 18, like 1 and 2, fix a single type and accept only the no-board
                    // value.
                    case 8:
                        info.wACType = eACType.eAPC2MR;
                        ret2 = info.wIODOBoardExist == eACIODOBoardExist.eACIODOBoardExist_no;
                        break;

                    case 18:
                        info.wACType = eACType.eAPC8RIOIP;
                        ret2 = info.wIODOBoardExist == eACIODOBoardExist.eACIODOBoardExist_no;
                        break;

                    case 19:
                        break;

                    // Code 20 mirrors code 4 for the eight-reader types.
                    case 20:
                        switch (info.wIODOBoardExist)
                        {
                            case eACIODOBoardExist.eACIODOBoardExist_IOBoard:
                                info.wACType = eACType.eAPC8R_IO;
                                break;

                            case eACIODOBoardExist.eACIODOBoardExist_IODOBoard:
                                info.wACType = eACType.eAPC8R_IODO;
                                break;

                            case eACIODOBoardExist.eACIODOBoardExist_no:
                                info.wACType = eACType.eAPC8R_No_IODO;
                                break;

                            default:
                                info.wACType = eACType.eAPC8R_No_IODO;
                                ret2 = false;
                                break;
                        }

                        break;

                    case 21:
                        break;

                    case 22:
                        switch (info.wIODOBoardExist)
                        {
                            case eACIODOBoardExist.eACIODOBoardExist_IO2Board:
                                info.wACType = eACType.eAPC8RLPR_IO2;
                                break;

                            case eACIODOBoardExist.eACIODOBoardExist_IODOBoard:
                                info.wACType = eACType.eAPC8RLPR_IODO;
                                break;

                            case eACIODOBoardExist.eACIODOBoardExist_no:
                                info.wACType = eACType.eAPC8RLPR_No_IODO;
                                break;

                            default:
                                info.wACType = eACType.eAPC8RLPR_No_IODO;
                                ret2 = false;
                                break;
                        }

                        break;


                    default:
                        break;
                }

                // Both checks must hold. For example, board code 5 fails ret1 and is stored as no
                // board; hardware 4 then picks the four-reader no-board type and keeps ret2 true,
                // yet the result is false.
                res = ret1 & ret2;

            }
            catch (Exception ex)
            {
                // Any exception, such as the PanelInfo cast for code 1, gives false after logging;
                // info may already be partly updated.
                res = false;
                RILCommonDebug.ErrorLog(ex, true);
            }

            return res;
        }
        #endregion

        #region implementation of IRequestFirmwareMessage interface

        /// <summary>
        /// Gets wether the panel canter value should be valid
        /// </summary>
        public bool SaveCounter { get; private set; }

        /// <summary>
        /// True when this request follows a firmware upgrade.
        /// </summary>
        public bool AfterFirmwareUpgrade { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Create message for initiating information on a panel
        /// </summary>
        /// <param name="id">The unique id to identify message</param>
        /// <param name="netid">The network unique id to identify the network connection</param>
        /// <param name="pnlid">The panel id</param>
        /// <param name="savecounter">Wether the panel canter value should be valid</param>
        /// <param name="afterfw">Wether the request was sent after Firmware upgrade</param>
        public RequestFirmwareMessage(int id, int netid, int pnlid, bool savecounter = false, bool afterfw = false)
            : base(id, netid, pnlid)
        {
            // The panel answers this command with an upload-firmware command rather than a
            // dedicated acknowledgement.
            Command = AC215Commands.eRequestFirmwareCommand;
            ExpectedResponse = AC215Commands.eUploadFirmwareCommand;
            IsCRC = false;
            SaveCounter = savecounter;
            AfterFirmwareUpgrade = afterfw;
            Data = new byte[0];
        }

        #endregion
    }
}
