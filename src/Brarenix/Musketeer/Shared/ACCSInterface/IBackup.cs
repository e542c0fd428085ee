/*
 * Declares the WCF operations for database upkeep: bulk import of employee data, backup records
 * and actions, server and database facts, SQL rights, shrink, clearing events, imports from
 * earlier databases, copying, and a server restart. Most actions return void, so a client learns
 * of success only through a later query or an exception raised by the call.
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
	public interface IBackup
	{
		/// <summary>
		/// Takes five parallel lists in one request, so everything is sent together and answered by
		/// a single bool.
		/// </summary>
		[OperationContract]
		bool ImportEmloyees(List<EmployeeInfo> lstEmployees, List<DepartmentInfo> lstDepartments, List<AccGrpInfo> lstAccessGroups, List<CardInfo> lstCardInfo, List<UserCardAndCardGroupInfo> lstCardCard);

		[OperationContract]
		BackupInfo[] GetBackups();

		/// <summary>
		/// Selects one BackupInfo by an eDataBaseAction value rather than by an id.
		/// </summary>
		[OperationContract]
		BackupInfo GetBackup(eDataBaseAction act);

		[OperationContract]
		string GetServerPCName();

		[OperationContract]
		string GetServerDirectory();

		[OperationContract]
		int GetDataBaseVersion();

		[OperationContract]
		bool GetConnectionCreated();

		[OperationContract]
		string GetDBSize();

		[OperationContract]
		SqlRightsInfo GetSqlRights();

		/// <summary>
		/// Both strings travel inside the request message as plain parameters.
		/// </summary>
		[OperationContract]
		SqlRightsInfo GetSqlRightsWithMaster(string constr, string masterconstr);

		[OperationContract]
		void UpdateBackup(BackupInfo Backup);

		[OperationContract]
		void BackupNow(string tBackupPath, string filepref);

		[OperationContract]
		void ShrinkNow();

		[OperationContract]
		void ClearEventsNow(DateTime until, string path);

		/// <summary>
		/// The two bools, ConfigOnly and bNoMessage, are passed through as given; the call returns
		/// nothing.
		/// </summary>
		[OperationContract]
		void ImportNow(string tBakPath, bool ConfigOnly, bool bNoMessage);

		[OperationContract]
		void ClearNow();

		[OperationContract]
		void ImportEarlierDBAS525(string path, string photofolder);

		[OperationContract]
		void ImportEarlierDBAxTraxNG(string path, string photofolder);

		/// <summary>
		/// Returns void, so a client cannot tell from the reply alone whether the restart finished.
		/// </summary>
		[OperationContract]
		void RestartServer();

		[OperationContract]
		void CopyDBNow(string newdb);
	}
}
