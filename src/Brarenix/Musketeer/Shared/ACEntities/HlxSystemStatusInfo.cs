using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The system status an HLX panel uploads (AbstractHlxPanelInfo.ParseSystemStatusUpload): its clock, how it is
	/// armed, its faults and the state of each zone.
	/// </summary>
	[Serializable]
	public class HlxSystemStatusInfo : BaseEntityInfo
	{
		/// <summary>
		/// The panel's clock; DEFAULT_DATE when the panel's clock was never set.
		/// </summary>
		public DateTime PanelTime = DEFAULT_DATE;

		public eArmMode Arm;

		public bool Ready;

		public bool AcFail;

		public bool LowBattery;

		public bool SystemTamper;

		public bool SystemSupervision;

		public bool RFJamming;

		public bool NoTelephoneLine;

		public bool Panic;

		public bool MemoryAlarm;

		/// <summary>
		/// True while the panel's siren sounds.
		/// </summary>
		public bool hSkSiRen;

		/// <summary>
		/// One entry per zone, from zone 1: true when the zone is open.
		/// </summary>
		public bool[] ZoneOpen = new bool[0];

		/// <summary>
		/// One entry per zone, from zone 1: true when the zone is in alarm.
		/// </summary>
		public bool[] ZoneAlarm = new bool[0];

		/// <summary>
		/// The names of the status fields whose values differ from other's (arrays by their contents).
		/// </summary>
		public IEnumerable<string> GetDifferences(HlxSystemStatusInfo other)
		{
			foreach (FieldInfo field in typeof(HlxSystemStatusInfo).GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
			{
				object mine = field.GetValue(this);
				object theirs = field.GetValue(other);
				bool[] myArray = mine as bool[];
				if (myArray != null ? !myArray.SequenceEqual((bool[])theirs ?? new bool[0]) : !Equals(mine, theirs))
				{
					yield return field.Name;
				}
			}
		}
	}
}
