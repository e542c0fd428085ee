using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The automation of an HLX panel: its two PGM outputs and the keypad option that goes with them.
	/// </summary>
	[Serializable]
	public class HlxAutomationSettingsInfo : BaseEntityInfo
	{
		/// <summary>
		/// The two PGM outputs; index 0 and 1 are the device numbers sent with their automation blocks.
		/// </summary>
		public HlxPGMInfo[] PGM = { new HlxPGMInfo(), new HlxPGMInfo() };

		/// <summary>
		/// True when the PGM outputs can be switched from the panel's keypad (the automation key option).
		/// </summary>
		public bool bPanelKeypadPGM;
	}
}
