/*
 * Shrinks the database through the shared BackupDB instance under the Shrink action kind. Execute
 * logs, runs DoShrinkNow, and on any exception logs it and sets ServerDatabase.RestartDb so a
 * restart is requested instead of the error leaving Execute.
 */
using System;
using DatabaseTasks;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using System.Data.OleDb;

namespace ShrinkDatabaseTasks
{
    internal sealed class ShrinkDatabaseTask : DatabaseTasks.BackupSession
    {
        public ShrinkDatabaseTask() {
            dbaAction = eDataBaseAction.Shrink;
        }
        internal override void Execute()
        {
            try
            {
                RILCommonDebug.DBG(Resources.CryptoHelper.LookupString(92632), false, Resources.CryptoHelper.LookupString(91096), Resources.CryptoHelper.LookupString(92654), 21);
                BaseDB<BackupDB>.Instance.DoShrinkNow();
            }
			catch (Exception ex)
			{
				RILCommonDebug.ErrorLog(ex, true, Resources.CryptoHelper.LookupString(91096), Resources.CryptoHelper.LookupString(92654), 26);
				ServerDatabase.RestartDb = true;
			}
		}
    }
}
