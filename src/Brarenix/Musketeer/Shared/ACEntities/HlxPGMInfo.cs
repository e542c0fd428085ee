using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The automation of one PGM output of an HLX panel. Each field is one byte of the automation configuration
	/// block, in the order declared.
	/// </summary>
	[Serializable]
	public class HlxPGMInfo : BaseEntityInfo
	{
		/// <summary>
		/// The panel event that drives the output, as the panel numbers its events.
		/// </summary>
		public byte wActivation;

		/// <summary>
		/// How the output follows the event, as the panel numbers its modes (follow, pulse, latch).
		/// </summary>
		public byte wMode;

		/// <summary>
		/// The pulse length in seconds, used in pulse mode.
		/// </summary>
		public byte wPulseTime;

		/// <summary>
		/// True when the output is active low.
		/// </summary>
		public bool bInverted;
	}
}
