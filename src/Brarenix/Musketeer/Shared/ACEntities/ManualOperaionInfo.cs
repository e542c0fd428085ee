using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A manual operation a client asks for: which inputs, outputs or readers (1-based), the operation and its timer.
	/// </summary>
	[Serializable]
	public class ManualOperaionInfo : BaseEntityInfo
	{
		/// <summary>
		/// The 1-based numbers of the inputs, outputs or readers operated.
		/// </summary>
		public int[] arrId = new int[0];

		/// <summary>
		/// The operation.
		/// </summary>
		public int iType;

		/// <summary>
		/// The reader selection, for reader operations.
		/// </summary>
		public int iMode;

		/// <summary>
		/// Only its minutes and seconds are used: how long a timed operation lasts.
		/// </summary>
		public DateTime dtTime;

		/// <summary>
		/// What the operation does.
		/// </summary>
		public eManual ManualType;

		/// <summary>
		/// The user slot whose antipassback is forgiven (ForgiveAntipassback).
		/// </summary>
		public int iUserSlot;

		/// <summary>
		/// The user (employee id) whose antipassback is forgiven.
		/// </summary>
		public int UserID;

		/// <summary>
		/// The panel of the operation (a mass operation names each panel here).
		/// </summary>
		public int IdPanel;
	}
}
