using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A report of the guard-tour (DT) system.
	/// </summary>
	[Serializable]
	public class DTReportInfo : BaseEntityInfo
	{
	}
}
