using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A Dahua video recorder.
	/// </summary>
	[Serializable]
	public class DahuaServerInfo : BaseEntityInfo
	{
	}
}
