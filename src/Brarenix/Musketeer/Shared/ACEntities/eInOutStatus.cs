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
		eiost_Active
	}
}
