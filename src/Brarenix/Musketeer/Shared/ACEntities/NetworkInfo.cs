using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A network of AC-215 panels.
	/// </summary>
	[Serializable]
	public class NetworkInfo : BaseNetworkInfo
	{
		/// <summary>
		/// The camera whose video network this is, or 0.
		/// </summary>
		public int IdCamera;
	}
}
