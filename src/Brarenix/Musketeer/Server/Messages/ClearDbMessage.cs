/*
 * A database clearing job. Run clears the database through the BackupDB singleton, runs
 * MinorUpgradeDB with no run info, then calls LicenseReaderUpdatedPanelStatus. Any failure is
 * logged and requests a restart.
 */
using System;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server.Messages
{
    internal sealed class ClearDbMessage : BaseDbMessage
    {
        #region C'tor / D'tor
        public ClearDbMessage()
        {
            dbaAction = eDataBaseAction.Clearing;
        }
        #endregion // C'tor / D'tor

        #region BaseDBMessage
        internal override void Run()
        {
            try
            {
                RILCommonDebug.DBG("Clear");
                BaseDB<BackupDB>.Instance.DoClearNow();
                // The cast types the null argument as RunInfo for overload resolution; this step
                // runs only if the clear succeeded, and any throw skips the steps after it.
                BaseDB<BackupDB>.Instance.MinorUpgradeDB((RunInfo)null);
                BaseDB<BackupDB>.Instance.LicenseReaderUpdatedPanelStatus();
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
                DB.RestartDb = true;
            }
        }
        #endregion // BaseDBMessage
    }
}
