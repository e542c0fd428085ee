using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The protocol family of a network's panels, as GetNetworksByType selects it.
	/// </summary>
	[Serializable]
	public enum eAcNetType
	{
		/// <summary>
		/// Networks of both families.
		/// </summary>
		All,

		/// <summary>
		/// AC-215 networks (NetworkInfo).
		/// </summary>
		Ac215,

		/// <summary>
		/// AC-825 networks (Ac825NetworkInfo).
		/// </summary>
		Ac825
	}
}
