/*
 * An export job that keeps a database name and three flags named denied, granted and recorded. Run
 * looks up that database's connection string and passes it, the name and the flags to DoExportNow
 * on the BackupDB singleton. Failures are logged and request a restart.
 */
using System;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server.Messages
{
    internal sealed class ExportDBMessage : BaseDbMessage
    {
        #region C'tor / D'tor
        public ExportDBMessage(string dbname, bool denied, bool granted, bool recorded)
        {
            dbaAction = eDataBaseAction.Exporting;
            strDBName = dbname;
            bDenied = denied;
            bGranted = granted;
            bRecorded = recorded;
        }
        #endregion // C'tor / D'tor

        #region BaseDBMessage
        internal override void Run()
        {
            try
            {
                RILCommonDebug.DBG("Export DB");
                // The connection string is resolved when Run executes, not when the message is
                // built, so it reflects the settings at that moment.
                BaseDB<BackupDB>.Instance.DoExportNow(DB.GetConnectionString(strDBName), strDBName, bDenied, bGranted, bRecorded);
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
                DB.RestartDb = true;
            }
        }
        #endregion // BaseDBMessage

        #region Data
        private readonly string strDBName;
        private readonly bool bDenied, bGranted, bRecorded;
        #endregion // Data
    }
}
