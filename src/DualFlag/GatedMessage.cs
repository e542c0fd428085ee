/*
 * A protocol message with two separate flags, open and locked, each read through a public getter
 * and written only through a private setter inside the class.
 */
using System.Diagnostics;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Server.Messages.Protocol825.Helpers;
using Brarenix.Musketeer.Shared.ACEntities;
using LinkedMessages;

namespace DualFlag
{
	internal sealed class GatedMessage : BaseAc825ProtocolMessage
	{
		public bool GetIsOpen()
		{
			return this.isOpen;
		}

		private void SetIsOpen(bool value)
		{
			this.isOpen = value;
		}

		public bool GetIsLocked()
		{
			return this.isLocked;
		}

		private void SetIsLocked(bool value)
		{
			this.isLocked = value;
		}

		/// <summary>
		/// These fields never show in the debugger's variable windows, so inspect the state through
		/// GetIsOpen and GetIsLocked.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool isOpen;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool isLocked;
	}
}
