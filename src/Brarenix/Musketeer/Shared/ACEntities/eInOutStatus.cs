using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The state of an input or output, as a status map shows it.
	/// </summary>
	[Serializable]
	public enum eInOutStatus
	{
		eiost_Normal,
		eiost_Active,

		// The input states of the AC-215 status report (codes 0, 1, 2), and the names the links
		// compare them with.
		STATUS_INPUT_NON_ACTIVE = eiost_Normal,
		STATUS_INPUT_CLOSED_CIRCUIT = eiost_Active,
		STATUS_INPUT_OPENED_CIRCUIT = 2,
		eInOutSatus_Closed = STATUS_INPUT_CLOSED_CIRCUIT,
		eInOutSatus_Opened = STATUS_INPUT_OPENED_CIRCUIT,
		eInOutSatus_Shunted = 3,
		OffState = STATUS_INPUT_NON_ACTIVE,

		// The input states of the AC-825 status report (codes 0, 1, 2).
		SHORTED = 4,
		OPEN = 5,
		CUT = 6
	}
}
