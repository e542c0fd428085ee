using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The function of a panel input, sent as the input type. The AC-215 names and the AC-825 numbered names are the same six functions.
	/// </summary>
	[Serializable]
	public enum eInputFunction : byte
	{
		/// <summary>
		/// No function given: a new input.
		/// </summary>
		None = 0,
		EMRResetButton = 1,
		PhysicalTamper,
		DownloadKit,
		DoorPosition,
		Supervised,
		TriggeredEvent,
		InputFunction1 = EMRResetButton,
		InputFunction2 = PhysicalTamper,
		InputFunction3 = DownloadKit,
		InputFunction4 = DoorPosition,
		InputFunction5 = Supervised,
		InputFunction6 = TriggeredEvent
	}
}
