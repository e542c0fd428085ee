using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// Interface for turning on and off manual operations on a set of outputs
    /// </summary>
    internal sealed class OutputManualMessage : BaseAcProtocolMessage, IOutputManualMessage
    {
        #region Fields

        /// <summary>
        /// The number of outputs that may be controlled by this message
        /// </summary>
        private const int NUMBER_OF_OUTPUTS = 16;

        /// <summary>
        /// The collection of output operation requests
        /// </summary>
        private readonly OutputOperation[] ouoOperations;

        #endregion

        #region implementation of IOutputManualMessage interface

        public OutputOperation[] Operations { get { return ouoOperations; } }

        #endregion

        #region Constructors

        /// <summary>
        /// Create message for turning on and off outputs in artificial manual mode
        /// </summary>
        /// <param name="id">The unique id to identify message</param>
        /// <param name="netid">The network unique id to identify the network connection</param>
        /// <param name="pnlid">The panel id</param>
        /// <param name="info">Output manual propertie info</param>
        public OutputManualMessage(int id, int netid, int pnlid, ManualOperaionInfo info)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.eOutputManualCommand;
            ExpectedResponse = AC215Commands.eOutputManualResponse;
            CanBeExpirated = true;
            ExpirationTime = new TimeSpan(0, 0, 15);
            Infos = new BaseEntityInfo[] { info };
            // Each output takes four bytes: the operation, an unused byte, then the timer minutes
            // and seconds, so 16 outputs fill 64 bytes.
            Data = new byte[64];

            ouoOperations = new OutputOperation[NUMBER_OF_OUTPUTS];
            // Output numbers are 1-based, and a number outside 1-16 throws; only the minutes and
            // seconds of dtTime are sent.
            foreach (int i in info.arrId)
            {
                ouoOperations[i - 1].OpType = (OutputOperationType)info.iType;
                ouoOperations[i - 1].TimerMinutes = (byte)info.dtTime.Minute;
                ouoOperations[i - 1].TimerSeconds = (byte)info.dtTime.Second;
            }
            for (int i = 0; i < NUMBER_OF_OUTPUTS && i < ouoOperations.Length; i++)
            {
                Data[i << 2] = (byte)ouoOperations[i].OpType;
                Data[(i << 2) + 2] = ouoOperations[i].TimerMinutes;
                Data[(i << 2) + 3] = ouoOperations[i].TimerSeconds;
            }
        }

        #endregion
    }
}
