using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// Class for forgiving the antipassback status at a reader
    /// </summary>
    internal sealed class ForgiveAntipassbackMessage : BaseAcProtocolMessage, IForgiveAntipassbackMessage
    {
        #region Fields

        /// <summary>
        /// Then reader to be reseted
        /// </summary>
        private readonly byte bytReader;

        /// <summary>
        /// The current user selection code
        /// </summary>
        private readonly ushort shtUserSelection;

        #endregion

        #region Properties

        /// <summary>
        /// The number of the reader that's antipassback status should be forgiven
        /// </summary>
        public byte Reader { get { return bytReader; } }

        /// <summary>
        /// The slot number code of the user that forgives the antipass
        /// </summary>
        public ushort UserSelection { get { return shtUserSelection; } }

        #endregion

        #region Constructors

        /// <summary>
        /// Create message for forgiving the antipassback status at a reader
        /// </summary>
        /// <param name="id">The unique id to identify message</param>
        /// <param name="netid">The network unique id to identify the network connection</param>
        /// <param name="pnlid">The panel id</param>
        /// <param name="fat">The number of forgiven antipassback reset</param>
        /// <param name="rdr">Then reader to be reseted</param>
        /// <param name="sel">Selection code</param>
        public ForgiveAntipassbackMessage(int id, int netid, int pnlid, int fat, int rdr, int sel)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.eForgiveAntipassbackCommand;
            ExpectedResponse = AC215Commands.eForgiveAntipassbackResponse;
            // The message expires if no response arrives within 15 seconds.
            CanBeExpirated = true;
            ExpirationTime = new TimeSpan(0, 0, 15);
            bytReader = (byte)rdr;
            shtUserSelection = (ushort)sel;
            Data = new byte[4];
            // fat and rdr are cut to their low byte, and sel to 16 bits sent high byte first.
            Data[0] = (byte)fat;
            Data[1] = (byte)rdr;
            byte[] usrSelection = BitConverter.GetBytes((short)sel);
            if (BitConverter.IsLittleEndian) Array.Reverse(usrSelection);
            Array.ConstrainedCopy(usrSelection, 0, Data, 2, 2);
        }

        #endregion
    }
}
