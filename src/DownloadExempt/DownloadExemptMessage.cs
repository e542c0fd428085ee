/*
 * A protocol message with one enabled flag, which anyone can read through GetIsEnabled but which
 * only the class itself can change through the private SetIsEnabled.
 */
using System.Diagnostics;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using LinkedMessages;

namespace DownloadExempt
{
	internal sealed class DownloadExemptMessage : BaseAc825ProtocolMessage
	{
		public bool GetIsEnabled()
		{
			return this.isEnabled;
		}

		private void SetIsEnabled(bool value)
		{
			this.isEnabled = value;
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool isEnabled;
	}
}
