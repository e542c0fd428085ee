/*
 * Manual output message; Operations returns the stored array itself, so callers writing to its
 * elements change the message's data.
 */
using Brarenix.Musketeer.Server.Messages.Common;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared;


namespace OutputManual
{
    internal sealed class OutputManualMessage : BaseAcProtocolMessage, IOutputManualMessage
    {
		private const int OUT_NO = 16;
		readonly OutputOperation[] operations;
		public OutputOperation[] Operations { get { return operations; } }
    }
}
