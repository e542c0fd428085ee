/*
 * A firmware request message that sends RequestFirmware with an empty payload, expects
 * RequestFirmwareResponse and sets BaseTicket on the base. Five flags (forced, partial, verbose,
 * silent and retained) are set by the constructor through private setters, and afterwards can only
 * be read through the public getters. Three static readonly integers are assigned once by the
 * static constructor.
 */
using System.Diagnostics;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using LinkedMessages;

namespace RequestFirmware
{
	internal sealed class Ac825ControlMessage : BaseAc825ProtocolMessage, IRequestFirmwareMessage, IMessage
	{
		public bool GetIsForced()
		{
			return this.isForced;
		}

		private void SetIsForced(bool value)
		{
			this.isForced = value;
		}

		public bool GetIsSilent()
		{
			return this.isSilent;
		}

		private void SetIsSilent(bool value)
		{
			this.isSilent = value;
		}

		public bool GetIsPartial()
		{
			return this.isPartial;
		}

		private void SetIsPartial(bool value)
		{
			this.isPartial = value;
		}

		public bool GetIsVerbose()
		{
			return this.isVerbose;
		}

		private void SetIsVerbose(bool value)
		{
			this.isVerbose = value;
		}

		public bool GetIsRetained()
		{
			return this.isRetained;
		}

		private void SetIsRetained(bool value)
		{
			this.isRetained = value;
		}

		/// <summary>
		/// The runtime runs this once, before the first instance is created or any static member is
		/// read, so the three readonly values are always set before they are used.
		/// </summary>
		static Ac825ControlMessage()
		{
			Ac825ControlMessage.FirmwareRequestCode = 149;
			Ac825ControlMessage.FirmwareRequestMask = 54;
			Ac825ControlMessage.FirmwareRequestFlags = 69;
		}

		/// <summary>
		/// forced and partial are required, while verbose, silent and retained default to false. So
		/// new Ac825ControlMessage(1, 2, 3, true, false) sets only the forced flag.
		/// </summary>
		public Ac825ControlMessage(int id, int netid, int pnlid, bool forced, bool partial, bool verbose = false, bool silent = false, bool retained = false) : base(id, netid, pnlid)
		{
			this.Command = AC215Commands.RequestFirmware;
			this.ExpectedResponse = AC215Commands.RequestFirmwareResponse;
			base.BaseTicket = true;
			this.SetIsForced(forced);
			this.SetIsPartial(partial);
			this.SetIsVerbose(verbose);
			this.Data = new byte[0];
			this.SetIsSilent(silent);
			this.SetIsRetained(retained);
		}

		public static readonly int FirmwareRequestCode;

		public static readonly int FirmwareRequestMask;

		public static readonly int FirmwareRequestFlags;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool isForced;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool isSilent;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool isPartial;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool isVerbose;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool isRetained;
	}
}
