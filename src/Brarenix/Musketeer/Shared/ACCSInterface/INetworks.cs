/*
 * Declares the WCF operations that store, list and filter network records typed as
 * BaseNetworkInfo, including filters by eNetworkType and by enabled state. It also declares modem
 * initialization, connect and disconnect operations on NetworkInfo. The overloaded delete and
 * update operations carry distinct WCF names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.ServiceModel;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.Licensing;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Shared.ACCSInterface
{
	/// <summary>
	/// A client contract of the server's database facade; ServerDatabase implements it.
	/// </summary>
	[ServiceContract]
	public interface INetworks
	{
		[OperationContract]
		int GetFreeNetworkSecond();

		[OperationContract]
		BaseNetworkInfo GetNetworkById(int id);

		[OperationContract]
		NetworkInfo GetNetworkByCamera(int cam);

		[OperationContract]
		BaseNetworkInfo[] GetNetworks();

		[OperationContract]
		BaseNetworkInfo[] GetFullNetworks();

		[OperationContract]
		BaseNetworkInfo[] GetNetworksEnabled();

		/// <summary>
		/// The eAcNetType.All default is a C# call-site default that WCF does not publish in
		/// service metadata. A generated proxy may therefore require the argument, while callers
		/// that use this interface directly get All when they omit it.
		/// </summary>
		[OperationContract]
		BaseNetworkInfo[] GetNetworksByType(eNetworkType t, eAcNetType eAcType = eAcNetType.All);

		[OperationContract]
		BaseNetworkInfo[] GetNetworksByTypeEnabled(eNetworkType t);

		[OperationContract]
		bool IsNetworkAddressUnique(BaseNetworkInfo info);

		[OperationContract]
		void DeleteNetwork(BaseNetworkInfo info);

		/// <summary>
		/// Published as DeleteNetwork2 so that the int-id delete does not clash with the
		/// BaseNetworkInfo delete of the same name.
		/// </summary>
		[OperationContract(Name = "DeleteNetwork2")]
		void DeleteNetwork(int id);

		[OperationContract]
		BaseNetworkInfo InsertNetwork(BaseNetworkInfo info);

		[OperationContract]
		void ModemInitialization(NetworkInfo info);

		[OperationContract]
		void ModemConnecting(NetworkInfo info);

		[OperationContract]
		void ModemDisconnecting(NetworkInfo info);

		[OperationContract]
		BaseNetworkInfo UpdateNetwork(BaseNetworkInfo info);

		/// <summary>
		/// Published as UpdateNetwork2 because of the bool overload, while the one-argument
		/// UpdateNetwork keeps the plain name.
		/// </summary>
		[OperationContract(Name = "UpdateNetwork2")]
		BaseNetworkInfo UpdateNetwork(BaseNetworkInfo info, bool hidden);

		[OperationContract]
		void UpdateNetworkStatus(int id, eNetworkStatus status);

		[OperationContract]
		InOutInfo[] GetOutputsByNetwork(int idNet);
	}
}
