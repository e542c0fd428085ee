using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// An AC-825 panel, the main panel of its network.
	/// </summary>
	[Serializable]
	public class Ac825PanelInfo : BasePanelInfo
	{
		/// <summary>
		/// The address of the main panel of an AC-825 network; its extensions follow it.
		/// </summary>
		public const int IdHardware825 = 1;

		/// <summary>
		/// The power state bits of the last status report, and each bit apart.
		/// </summary>
		public byte bytVoltageStatus;

		public bool bAuxStatus;

		public bool bVInStatus;

		public bool bVexpStatus;

		public bool bReadersVoltage;

		public bool bSrcOfSystem;

		public bool bAuxPowerBoard;

		public bool bBatteryStatus;

		public bool bCaseTamper;

		/// <summary>
		/// The event number the panel sends with an access request it makes in configuration mode:
		/// such a request is not logged, and logged events are numbered from 1.
		/// </summary>
		public const int EventNumConfigMode = 0;

		/// <summary>
		/// The panel's processor, as its firmware answer reports it.
		/// </summary>
		public MCU_Type_AC825 MCU_Type = MCU_Type_AC825.NotReported;

		/// <summary>
		/// The extensions the panel reported in its last full answer.
		/// </summary>
		public PanelExt825Info[] ExtensionanelExt825 = new PanelExt825Info[0];
	}
}
