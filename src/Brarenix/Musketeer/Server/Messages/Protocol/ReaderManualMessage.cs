using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// Interface for turning on and off manual operations on a set of readers
    /// </summary>
    internal sealed class ReaderManualMessage : BaseAcProtocolMessage, IReaderManualMessage
    {
        #region Fields

        /// <summary>
        /// The collection of reader operations
        /// </summary>
        private readonly ReaderOperation[] rdoOperations;

        #endregion
  
        #region implementation of IReaderManualMessage interface

        public ReaderOperation[] Operations { get { return rdoOperations; } }

        #endregion

        #region Constructors

        /// <summary>
        /// Create message for turning on and off readers in artificial manual mode
        /// </summary>
        /// <param name="id">The unique id to identify message</param>
        /// <param name="netid">The network unique id to identify the network connection</param>
        /// <param name="pnlid">The panel id</param>
        /// <param name="info">Reader manual properties info</param>
        public ReaderManualMessage(int id, int netid, int pnlid, ManualOperaionInfo info)
            : base(id, netid, pnlid)
        {
            Command = AC215Commands.eReaderManualCommand;
            ExpectedResponse = AC215Commands.eReaderManualResponse;
            CanBeExpirated = true;
            ExpirationTime = new TimeSpan(0, 0, 15);
            Infos = new BaseEntityInfo[] { info };
            Data = new byte[16];

            // Eight readers at two bytes each, operation then selection, fill the 16-byte buffer.
            rdoOperations = new ReaderOperation[8];
            ReaderSelection[] rdsSelections = new ReaderSelection[8];

            // Reader numbers are 1-based, and a number outside 1-8 throws.
            foreach (int i in info.arrId)
            {
                rdoOperations[i - 1] = (ReaderOperation)info.iType;
                rdsSelections[i - 1] = (ReaderSelection)info.iMode;
            }
            for (int i = 0; i < 8 && i < rdoOperations.Length && i < rdsSelections.Length; i++)
            {
                Data[i << 1] = (byte)rdoOperations[i];
                Data[(i << 1) + 1] = (byte)rdsSelections[i];
            }
        }

        #endregion
    }
}
