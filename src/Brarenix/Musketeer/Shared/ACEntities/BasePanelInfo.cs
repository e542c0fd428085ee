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
		/// The main panel of an AC-825 network (not one of its extensions).
		/// </summary>
		public bool Is825 => this is Ac825PanelInfo;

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

		/// <summary>
		/// The panel clock's offset from the server's, in ticks.
		/// </summary>
		public long lTimespanTicks;

		/// <summary>
		/// When the panel last reported its firmware.
		/// </summary>
		public DateTime dtLastDate;

		/// <summary>
		/// Whether a change of the panel also rebuilds its doors, readers, inputs and outputs.
		/// </summary>
		public bool bUpdateComponents;

		/// <summary>
		/// Panel configuration: event filter (0 none), antipassback time zone, low level alarm of
		/// the USB storage, time zone of the panel's location, daylight saving, and how long
		/// without communication before the panel acts alone.
		/// </summary>
		public byte wEventFilter;

		public int IdTimezoneAntipass;

		public int wUSBAlarmRange;

		public int iTimeZoneLocation;

		public bool bDayLight;

		public DateTime dtCommunicationTimeout;

		/// <summary>
		/// An event number brought into the panel's range: past the largest number it starts
		/// again from 1 (two bytes for the AC-215 family, three for the AC-825).
		/// </summary>
		public int ValidEventNum(int num)
		{
			return ValidEventNum(num, wACType);
		}

		public static int ValidEventNum(int num, eACType acType)
		{
			int max = acType >= eACType.AC_8250_25 && acType != eACType.AC_Unknown_255 ? 0xFFFFFF : ushort.MaxValue;
			if (num < 1) return 1;
			return (num - 1) % max + 1;
		}

		/// <summary>
		/// The sounder state the panel reported (0..7).
		/// </summary>
		public byte wSounder;

		/// <summary>
		/// 128 while the sounder is under manual control, else 0.
		/// </summary>
		public byte wSounderManual;

		/// <summary>
		/// The inputs of the panel.
		/// </summary>
		public InOutInfo[] Inputs = new InOutInfo[0];

		/// <summary>
		/// The panel's outputs in slot order, as a manual output operation addresses them: an output that
		/// opens a door is named by the door (a copy of the output with the door's description).
		/// </summary>
		public InOutInfo[] PanelOutputsAndDoorArrray(InOutInfo[] outputs, DoorInfo[] doors)
		{
			var result = new InOutInfo[outputs == null ? 0 : outputs.Length];
			for (int i = 0; i < result.Length; i++)
			{
				InOutInfo output = outputs[i];
				DoorInfo door = doors == null ? null : Array.Find(doors, d => d != null && output != null && d.IdOutput == output.ID);
				if (door != null)
				{
					output = (InOutInfo)output.Clone();
					output.tDesc = door.tDesc;
				}
				result[i] = output;
			}
			return result;
		}
	}
}
