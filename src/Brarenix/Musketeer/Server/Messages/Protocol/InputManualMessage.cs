using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// Interface for turning on and off manual operations on a set of inputs
    /// </summary>
    internal sealed class InputManualMessage : BaseAcProtocolMessage, IInputManualMessage
    {
        #region Fields

        /// <summary>
        /// The number of inputs that may be controlled by this message
        /// </summary>
        private const int NUMBER_OF_INPUTS = 16;

        #endregion

        #region implementation of IInputManualMessage interface
        public InputOperation[] Operations { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Create message for turning on and off inputs in artificial manual mode
        /// </summary>
        /// <param name="id">The unique id to identify message</param>
        /// <param name="netid">The network unique id to identify the network connection</param>
        /// <param name="pnlid">The panel id</param>
        /// <param name="info">Input manual properties info</param>
        public InputManualMessage(int id, int netid, int pnlid, ManualOperaionInfo info)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.eInputManualCommand;
            ExpectedResponse = AC215Commands.eInputManualResponse;
            CanBeExpirated = true;
            ExpirationTime = new TimeSpan(0, 0, 15);
            Infos = new BaseEntityInfo[] { info };
            // Each input takes one byte; inputs missing from arrId stay at operation value 0.
            Data = new byte[NUMBER_OF_INPUTS];
            Operations = new InputOperation[NUMBER_OF_INPUTS];
            // Input numbers in arrId are 1-based, and a number outside 1-16 throws
            // IndexOutOfRangeException.
            foreach (int i in info.arrId)
                Operations[i - 1] = (InputOperation)info.iType;
            for (int i = 0; i < NUMBER_OF_INPUTS && i < Operations.Length; i++)
                Data[i] = (byte)Operations[i];
        }

        #endregion
    }
}
