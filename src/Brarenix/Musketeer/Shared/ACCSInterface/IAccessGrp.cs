/*
 * Declares the WCF operations for access groups: list, fetch by id, insert, update and delete,
 * carried as AccGrpInfo or an int id, plus a camera lookup keyed by a group id.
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
	public interface IAccessGrp
	{
		[OperationContract]
		Brarenix.Musketeer.Shared.ACEntities.AccGrpInfo[] GetAccessGrp();

		[OperationContract]
		Brarenix.Musketeer.Shared.ACEntities.AccGrpInfo GetAccessGrpById(int id);

		/// <summary>
		/// Unlike GetAccessGrp, the result arrives as a serialized DataSet, so clients read columns
		/// by name rather than AccGrpInfo properties.
		/// </summary>
		[OperationContract]
		System.Data.DataSet GetAccessGrpDS();

		[OperationContract]
		int InsertAccGrp(Brarenix.Musketeer.Shared.ACEntities.AccGrpInfo info);

		[OperationContract]
		void UpdateAccGrp(Brarenix.Musketeer.Shared.ACEntities.AccGrpInfo info);

		[OperationContract]
		void DeleteAccGrp(int id);

		/// <summary>
		/// The one operation here whose result is not an access-group type; it returns
		/// CameraViTraxInfo records for the given group id.
		/// </summary>
		[OperationContract]
		CameraViTraxInfo[] GetFreeLPRCamerasForAccessGroup(int idGRP);
	}
}
