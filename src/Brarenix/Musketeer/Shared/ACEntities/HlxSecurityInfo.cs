using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The security configuration of an HLX panel: its delays, its siren time and the supervision options. Each
	/// field is one byte of the security configuration block, in the order declared.
	/// </summary>
	[Serializable]
	public class HlxSecurityInfo : BaseEntityInfo
	{
		/// <summary>
		/// The entry delay in seconds.
		/// </summary>
		public byte wEntryDelay;

		/// <summary>
		/// The exit delay in seconds.
		/// </summary>
		public byte wExitDelay;

		/// <summary>
		/// How long the siren sounds, in minutes.
		/// </summary>
		public byte wSirenTime;

		/// <summary>
		/// The period in hours within which every wireless device must transmit; 0 turns supervision off.
		/// </summary>
		public byte wSupervisionTime;

		/// <summary>
		/// True when the panel reports critical failures.
		/// </summary>
		public bool bCriticalFail;
	}
}
