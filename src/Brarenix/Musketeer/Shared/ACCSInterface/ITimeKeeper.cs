/*
 * WCF service contract for timegroup editing, for the TimeKeeper database, and for TK-prefixed
 * calls on access groups, departments, cards, users, panels and readers. EmployeesAddEditByTK,
 * EmployeesDeleteByTK and the three Cards...ByTK calls each return an entity array, one call per
 * kind of change. ImportToTimeKeeper and RestartSyncronization sit beside two bool checks on the
 * TimeKeeper database.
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
	public interface ITimeKeeper
	{
		/// <summary>
		/// The int parameter is named info and becomes the message element name, so renaming it
		/// breaks existing clients.
		/// </summary>
		[OperationContract]
		void DeleteTimegroup(int info);

		[OperationContract]
		int InsertTimegroup(TATimegroupInfo info);

		[OperationContract]
		void UpdateTimegroup(TATimegroupInfo info);

		/// <summary>
		/// Takes only the two flags bEx and bNoData and returns a bool.
		/// </summary>
		[OperationContract]
		bool ImportToTimeKeeper(bool bEx, bool bNoData);

		[OperationContract]
		void RestartSyncronization();

		[OperationContract]
		bool IsTimeKeeperDBExists();

		[OperationContract]
		bool IsTimeKeeperDBValid();

		[OperationContract]
		EmployeeInfo[] EmployeesAddEditByTK();

		[OperationContract]
		EmployeeInfo[] EmployeesDeleteByTK();

		[OperationContract]
		CardInfo[] CardsAddEditByTK();

		[OperationContract]
		CardInfo[] CardsDeleteByTK();

		[OperationContract]
		CardInfo[] CardsDetachFromUserByTK();

		/// <summary>
		/// Access groups and departments travel as BaseEntityInfo, and their inserts return an int;
		/// the card, user, panel and reader inserts return nothing.
		/// </summary>
		[OperationContract]
		int TKInsertAccGrp(BaseEntityInfo info);

		[OperationContract]
		void TKUpdateAccGrp(BaseEntityInfo info);

		[OperationContract]
		void TKDeleteAccGrp(int id);

		[OperationContract]
		int TKInsertDepartment(BaseEntityInfo info);

		[OperationContract]
		void TKUpdateDepartment(BaseEntityInfo info);

		[OperationContract]
		void TKDeleteDepartment(int id);

		[OperationContract]
		void TKInsertATCard(CardInfo info);

		[OperationContract]
		void TKUpdateATCard(CardInfo info);

		[OperationContract]
		void TKDeleteATCard(int id);

		[OperationContract]
		void TKInsertATUser(EmployeeInfo info);

		[OperationContract]
		void TKUpdateATUser(EmployeeInfo info);

		[OperationContract]
		void TKDeleteATUser(int id);

		[OperationContract]
		void TKInsertPanel(BasePanelInfo info);

		[OperationContract]
		void TKUpdatePanel(BasePanelInfo info);

		[OperationContract]
		void TKDeletePanel(int id);

		/// <summary>
		/// Readers only have an insert here; TKUpdateReader and TKDeleteReader belong to IReaders.
		/// </summary>
		[OperationContract]
		void TKInsertReader(ReaderInfo info);
	}
}
