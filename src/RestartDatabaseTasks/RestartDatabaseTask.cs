/*
 * Requests a database restart without touching the data. Execute logs and sets
 * ServerDatabase.RestartDb, and with no BackupDB call to fail it needs no try block. Its action
 * kind is recorded as Exception.
 */
using System;
using DatabaseTasks;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using System.Data.OleDb;

namespace RestartDatabaseTasks
{
    internal sealed class RestartDatabaseTask : DatabaseTasks.BackupSession
    {
        public RestartDatabaseTask() {
            dbaAction = eDataBaseAction.Exception;
        }
        internal override void Execute()
        {
			RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(92462), false, Resources.CryptoHelper.LookupString(91096), Resources.CryptoHelper.LookupString(92480), 17);
			ServerDatabase.RestartDb = true;
		}
    }
}
