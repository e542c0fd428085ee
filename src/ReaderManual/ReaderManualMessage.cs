/*
 * Manual reader message; Operations returns the stored array itself, so element writes by callers
 * change the message.
 */
using Brarenix.Musketeer.Server.Messages.Common;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared;


namespace ReaderManual
{
    internal sealed class ReaderManualMessage : BaseAcProtocolMessage, IReaderManualMessage
    {
        readonly ReaderOperation[] operations;
        public ReaderOperation[] Operations { get { return operations; } }
    }
}
