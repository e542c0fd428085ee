using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A patrol reader of the guard-tour (DT) system.
	/// </summary>
	[Serializable]
	public class DTReaderInfo : BaseEntityInfo
	{
	}
}
