/*
 * Declares the WCF operations a client uses to read, add and delete AccReaderTZInfo rows. IACComm
 * takes this contract in with the others, so these calls go through that one endpoint under this
 * contract's own actions.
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
	public interface IAccReaderTZ
	{
		[OperationContract]
		Brarenix.Musketeer.Shared.ACEntities.AccReaderTZInfo[] GetAccReaderTZ();

		[OperationContract]
		Brarenix.Musketeer.Shared.ACEntities.AccReaderTZInfo[] GetAccReadresNotNeverByAccTZ(int id);

		[OperationContract]
		Brarenix.Musketeer.Shared.ACEntities.AccReaderTZInfo[] GetReadresTZByAcc(int id);

		[OperationContract]
		Brarenix.Musketeer.Shared.ACEntities.AccReaderTZInfo[] GetReadresTZByAccTZ(int id, int tz);

		/// <summary>
		/// Filters by id, tz and rdr together, where the reads above filter by id alone or by id
		/// and tz.
		/// </summary>
		[OperationContract]
		Brarenix.Musketeer.Shared.ACEntities.AccReaderTZInfo[] GetReadresTZByAllParam(int id, int tz, int rdr);

		[OperationContract]
		int GetReadresTZNumByAccessGroupReader(int id, int rdr);

		[OperationContract]
		Brarenix.Musketeer.Shared.ACEntities.AccReaderTZInfo[] GetReadresTZByID(int id);

		/// <summary>
		/// Deletes by the fields of the given row, where DeleteAccReaderTZById takes only an id.
		/// </summary>
		[OperationContract]
		void DeleteAccReaderTZByTZ(Brarenix.Musketeer.Shared.ACEntities.AccReaderTZInfo info);

		[OperationContract]
		void DeleteAccReaderTZById(int id);

		/// <summary>
		/// Takes an array, so a batch of rows is deleted in one call.
		/// </summary>
		[OperationContract]
		void DeleteMassAccReaderTZ(Brarenix.Musketeer.Shared.ACEntities.AccReaderTZInfo[] artz);

		[OperationContract]
		int InsertAccReaderTZ(Brarenix.Musketeer.Shared.ACEntities.AccReaderTZInfo info);
	}
}
