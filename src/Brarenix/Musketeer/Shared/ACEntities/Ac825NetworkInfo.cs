using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A network of AC-825 panels and their extensions.
	/// </summary>
	[Serializable]
	public class Ac825NetworkInfo : BaseNetworkInfo
	{
	}
}
