/*
 * Declares the WCF operations over HLXDoorRemoteActivationInfo records, which are looked up or
 * deleted by an HLX id, a door id or a record id. Inserts come in two forms: a single form that
 * returns the record, and a batch form that takes an array and returns nothing.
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
	public interface IHLXDoorRemoteActivation
	{
		[OperationContract]
		HLXDoorRemoteActivationInfo[] GetHLXDoorRemoteActivationInfoByHLX(int id);

		[OperationContract]
		HLXDoorRemoteActivationInfo[] GetHLXDoorRemoteActivationInfoLinkByDoor(int id);

		[OperationContract]
		HLXDoorRemoteActivationInfo GetHLXDoorRemoteActivationInfoLinkByID(int id);

		[OperationContract]
		HLXDoorRemoteActivationInfo InsertHLXDoorRemoteActivationInfo(HLXDoorRemoteActivationInfo info);

		/// <summary>
		/// This is the array form of the insert. It returns void, so the caller gets no per-record
		/// result back.
		/// </summary>
		[OperationContract]
		void InsertHLXDoorRemoteActivationInfos(HLXDoorRemoteActivationInfo[] infos);

		[OperationContract]
		void UpdateHLXDoorRemoteActivationInfo(HLXDoorRemoteActivationInfo info);

		[OperationContract]
		void DeleteHLXDoorRemoteActivationInfoDoorId(int id);

		[OperationContract]
		void DeleteHLXDoorRemoteActivationInfoHLXId(int id);

		[OperationContract]
		void DeleteHLXDoorRemoteActivationInfoById(int id);
	}
}
