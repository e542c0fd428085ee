/*
 * WCF service contract for ReaderAccessInfo records, queried by id, by reader, by pcname or by the
 * reader and pcname pair, plus insert, update and delete. Lookups that can match many rows return
 * arrays, while the by-id and reader-plus-pcname lookups return a single object. Deletion works by
 * record id or by reader.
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
	public interface IReaderAccess
	{
		[OperationContract]
		ReaderAccessInfo[] GetReaderAccess();

		[OperationContract]
		ReaderAccessInfo GetReaderAccessById(int id);

		[OperationContract]
		ReaderAccessInfo[] GetReaderAccessByReader(int rdr);

		[OperationContract]
		ReaderAccessInfo[] GetReaderAccessByPcName(string pcname);

		[OperationContract]
		ReaderAccessInfo GetReaderAccessByReaderAndPcName(int rdr, string pcname);

		[OperationContract]
		int InsertReaderAccess(ReaderAccessInfo info);

		[OperationContract]
		void UpdateReaderAccess(ReaderAccessInfo info);

		[OperationContract]
		void DeleteReaderAccess(int id);

		[OperationContract]
		void DeleteReaderAccessByReader(int rdr);
	}
}
