/*
 * A shrink job: Run asks the BackupDB singleton to shrink now and, if that throws, logs the
 * exception and sets DB.RestartDb to request a restart.
 */
using System;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server.Messages
{
    internal sealed class ShrinkDBMessage : BaseDbMessage
    {
        #region C'tor / D'tor
        public ShrinkDBMessage()
        {
            // Shrinking is the action that Action and ToString report.
            dbaAction = eDataBaseAction.Shrinking;
        }
        #endregion // C'tor / D'tor

        #region BaseDBMessage
        internal override void Run()
        {
            try
            {
                RILCommonDebug.DBG("Shrink DB");
                BaseDB<BackupDB>.Instance.DoShrinkNow();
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
