/*
 * A manual reader message on the 825 protocol base. Its property returns the same array instance
 * it holds, so callers share the ReaderOperation elements.
 */
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Server.Messages.Protocol825;

namespace App.Messages.ReaderManual
{
    internal sealed class ReaderManualMessage : BaseAc825ProtocolMessage, IReaderManualMessage, IMessage
    {
        private readonly ReaderOperation[] operations;
        public ReaderOperation[] Operations => operations;
    }
}
