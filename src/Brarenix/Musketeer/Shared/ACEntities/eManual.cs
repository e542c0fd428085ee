using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The kind of a manual operation of a panel (ManualOperaionInfo.ManualType).
	/// </summary>
	[Serializable]
	public enum eManual
	{
		/// <summary>
		/// Erase every user and card of the panel.
		/// </summary>
		FORMAT_ALL,

		/// <summary>
		/// Operate inputs, outputs, readers or sounders of an AC-215 panel; forgive a user's
		/// antipassback.
		/// </summary>
		Inputs,
		Outputs,
		Readers,
		Sounders,
		ForgiveAntipassback,

		/// <summary>
		/// The names the AC-825 network uses for the same operations, and its special requests
		/// (SendSpecialRequestsMessage).
		/// </summary>
		Input = Inputs, Ouput = Outputs, Reader = Readers, Sounder = Sounders, Forgive = ForgiveAntipassback,
		SpecialRequests,

		// Output operations the engine makes itself (auto-open, plate readers, HLX links).
		OutPut = Outputs, FORCE_OPEN_OUTPUT = Outputs, MANUAL_OPEN_DOOR = Outputs, OpenDoor = Outputs, SetActionState = Outputs
	}
}
