using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// An input or output of a panel.
	/// </summary>
	[Serializable]
	public class InOutInfo : BaseEntityInfo
	{
		public int IdPanel;

		/// <summary>
		/// The number on its panel, from 1.
		/// </summary>
		public int IdInOut;

		public eInputFunction eType;

		public bool bIsNormallyClosed;

		public DateTime dtDelay;

		/// <summary>
		/// Whether this is an input or an output.
		/// </summary>
		public eInOutType eTypeFunction;

		/// <summary>
		/// The state as the panel reported it (eInOutStatus).
		/// </summary>
		public byte wStatus;

		public byte wStatusManual;

		/// <summary>
		/// 1 while the panel reports the input armed.
		/// </summary>
		public byte wInputArmed;

		/// <summary>
		/// The door the input belongs to, looked up before the status goes to the clients.
		/// </summary>
		public int DoorId;
	}
}
