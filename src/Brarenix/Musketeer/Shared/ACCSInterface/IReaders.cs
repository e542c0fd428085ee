/*
 * WCF service contract for reader records and reader-related settings. Readers are looked up by
 * id, reader format, door, panel, slot within a panel or acc, and CanAddReaders returns an int
 * from an eACType and a board-only flag. Antipass settings go per reader or for a whole panel at
 * once. TKUpdateReader and TKDeleteReader sit beside the plain calls, while TKInsertReader lives
 * in ITimeKeeper.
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
	public interface IReaders
	{
		[OperationContract]
		int CanAddReaders(eACType ACType, bool bBoardOnly);

		[OperationContract]
		ReaderInfo GetReaderById(int id);

		[OperationContract]
		ReaderInfo[] GetReadersByReaderFormat(int id);

		[OperationContract]
		ReaderInfo[] GetReaders();

		[OperationContract]
		int GetReadersNum();

		[OperationContract]
		ReaderInfo[] GetReadersByDoor(int door);

		[OperationContract]
		ReaderInfo[] GetReadersByPanel(int pnlid);

		/// <summary>
		/// The slot is a byte, so it can only range from 0 to 255, while the panel id is an int.
		/// </summary>
		[OperationContract]
		ReaderInfo GetReaderBySlot(byte rdr, int pnlid);

		[OperationContract]
		ReaderInfo[] GetReadersFreeByAcc(int acc);

		[OperationContract]
		AccessGroupReadersInfo GetAllReadersAndAccessGroups(int IdAccGrp);

		[OperationContract]
		void UpdateReaderStatus(ReaderInfo rdr);

		[OperationContract]
		void UpdateReader(ReaderInfo info);

		[OperationContract]
		void UpdateReadersByReaderFormat(int id);

		[OperationContract]
		void UpdateDoorAntipassEnabled(int wReader, int IdPanel, bool bAntipassEnabled);

		/// <summary>
		/// Sends a whole bool array for the panel in a single call, unlike
		/// UpdateDoorAntipassEnabled above, which sets one reader's flag per call.
		/// </summary>
		[OperationContract]
		void UpdateDoorsAntipassEnabled(int IdPanel, bool[] bAntipassEnabled);

		[OperationContract]
		bool HasAntipass(long ID);

		/// <summary>
		/// Returns a byte rather than a bool and, like HasAntipass, takes a long id.
		/// </summary>
		[OperationContract]
		byte HasAlarmsOrAntipass(long ID);

		[OperationContract]
		void TKUpdateReader(ReaderInfo info);

		[OperationContract]
		void TKDeleteReader(int id);
	}
}
