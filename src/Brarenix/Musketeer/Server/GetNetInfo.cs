namespace Brarenix.Musketeer.Server
{
	using Shared.ACEntities;

	/// <summary>
	/// Generic delegate for retreiving the network information.
	/// </summary>
	/// <typeparam name="TNetworkInfo">Subclass of BaseNetworkInfo type.</typeparam>
	/// <returns>Subclass of BaseNetworkInfo type.</returns>
	internal delegate TNetworkInfo GetNetInfo<out TNetworkInfo>() where TNetworkInfo : BaseNetworkInfo;
}
