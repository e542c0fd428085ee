/*
 * A restart job: Run only logs and sets DB.RestartDb, calling nothing on the BackupDB singleton
 * and having no catch.
 */
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server.Messages
{
    internal sealed class RestartServerMessage : BaseDbMessage
    {
        #region C'tor / D'tor
        public RestartServerMessage()
        {
            dbaAction = eDataBaseAction.Restart;
        }
        #endregion // C'tor / D'tor
        internal override void Run()
        {
            RILCommonDebug.DBG("Restart");
            DB.RestartDb = true;
        }
    }
}
