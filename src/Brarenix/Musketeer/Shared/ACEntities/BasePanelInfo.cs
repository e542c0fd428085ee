using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// What every panel kind keeps: its address on its network and its model.
	/// </summary>
	[Serializable]
	public class BasePanelInfo : BaseEntityInfo
	{
		/// <summary>
		/// The panel's address on its network.
		/// </summary>
		public int IdHardware;

		public bool bDoublePanel;

		/// <summary>
		/// The controller model (eACType).
		/// </summary>
		public eACType wACType;

		public eACIODOBoardExist wIODOBoardExist;

		public bool bAntipassSoft;

		/// <summary>
		/// The number of the last event read from the panel.
		/// </summary>
		public int iEventNum;

		/// <summary>
		/// Event numbers run from 1 and are sent in two bytes.
		/// </summary>
		public bool IsValidEventNumber(int num)
		{
			return num >= 1 && num <= ushort.MaxValue;
		}

		/// <summary>
		/// The network the panel belongs to.
		/// </summary>
		public int IdNetwork;

		/// <summary>
		/// The firmware and bootloader versions the panel reported; bVersionOK when they are usable.
		/// </summary>
		public string tFirmware = string.Empty;

		public string tBootloader = string.Empty;

		public bool bVersionOK;

		/// <summary>
		/// The state of the last manual operation on the panel.
		/// </summary>
		public byte wStatusManual;

		/// <summary>
		/// The description a panel gets when the user gave none: its kind and hardware address.
		/// </summary>
		public string SetDefaultDescription()
		{
			tDesc = SharedResources.Resources.Strings.strPanel + " " + IdHardware;
			return tDesc;
		}


		/// <summary>
		/// The panel's state (ePanelStatus).
		/// </summary>

		/// <summary>
		/// The number of the last event of a full upload, or -1 when a full upload is to start.
		/// </summary>
		public int iFullUploadNum;

		/// <summary>
		/// The panel's clock as the panel last reported it.
		/// </summary>
		public DateTime dtPanelClock;
	}
}
