/*
 * A firmware acknowledgement message that sends FirmwareAck with a 12-byte payload and accepts
 * either a plain Ack or a FirmwareAckResponse reply. It keeps an ack state that callers may set,
 * and an ack-received flag that only RegisterRetry can set.
 */
using System.Diagnostics;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Server.Messages.Protocol825.Extensions;
using Brarenix.Musketeer.Shared.ACEntities;
using LinkedMessages;

namespace FirmwareAckMessages
{
	internal sealed class FirmwareAckMessage : BaseAc825ProtocolMessage
	{
		public eFirmwareAck GetAckState()
		{
			return this.ackState;
		}

		public void SetAckState(eFirmwareAck value)
		{
			this.ackState = value;
		}

		public bool GetAckReceived()
		{
			return this.ackReceived;
		}

		private void SetAckReceived(bool value)
		{
			this.ackReceived = value;
		}

		public FirmwareAckMessage(int id, int netid, int pnlid) : base(id, netid, pnlid)
		{
			this.Command = AC215Commands.FirmwareAck;
			this.ExpectedResponse = AC215Commands.Ack;
			this.AlternativeExpectedResponse = AC215Commands.FirmwareAckResponse;
			base.BaseTicket = true;
			// The payload starts as 12 zero bytes.
			this.Data = new byte[12];
		}

		/// <summary>
		/// Each call raises retryCount by one. Calls one to nine return false, and the tenth and
		/// every later call set the flag and return true; for example, retryCount 9 gives false and
		/// 10 gives true.
		/// </summary>
		public bool RegisterRetry()
		{
			this.retryCount++;
			if (!(this.retryCount < 10))
			{
				this.SetAckReceived(true);
			}
			return this.GetAckReceived();
		}

		private int retryCount;

		private const int MaxRetries = 10;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool ackReceived;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private eFirmwareAck ackState;
	}
}
