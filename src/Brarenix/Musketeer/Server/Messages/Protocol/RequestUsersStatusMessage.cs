using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// Interface for requesting of panel's user status
    /// </summary>
    internal sealed class RequestUsersStatusMessage : BaseAcProtocolMessage
    {
        #region Properties

        /// <summary>
        /// Gets wether the user's status should be saved to database
        /// </summary>
        public bool SaveToDB { get; private set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Create message for requesting user states
        /// </summary>
        /// <param name="id">The unique id to identify message</param>
        /// <param name="netid">The network unique id to identify the network connection</param>
        /// <param name="pnlid">The panel id</param>
        /// <param name="usrs">The users to be requested</param>
        /// <param name="savetodb">Should the user's status be saved to database</param>
        public RequestUsersStatusMessage(int id, int netid, int pnlid, int[] usrs, bool savetodb)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.eUsersStatusCommand;
            ExpectedResponse = AC215Commands.eUsersStatusResponse;
            // Up to eight user numbers are sent as 16-bit big-endian values; unused slots stay
            // zero, and extra users are ignored.
            Data = new byte[16];
            SaveToDB = savetodb;
            if (usrs != null)
                for (int i = 0; i < 8 && i < usrs.Length; i++)
                {
                    // User numbers above 32767 are cut to 16 bits by the cast.
                    byte[] usrNum = BitConverter.GetBytes((short)usrs[i]);
                    if (BitConverter.IsLittleEndian) Array.Reverse(usrNum);
                    Array.ConstrainedCopy(usrNum, 0, Data, i << 1, 2);
                }
        }

        #endregion
    }
}
