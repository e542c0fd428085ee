/*
 * An event-clearing job. When scheduled, Run calls LimitPanelEventsAndMessages on the BackupDB
 * singleton; otherwise it calls ClearPanelEventsAndMessages with the stored date and path.
 * Failures are logged and request a restart.
 */
using System;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server.Messages
{
    internal sealed class ClearEventsDbMessage : BaseDbMessage
    {
        #region C'tor / D'tor
        public ClearEventsDbMessage(DateTime until, string path, bool scheduled)
        {
            dbaAction = eDataBaseAction.ClearingEvents;
            _until = until;
            _path = path;
            _scheduled = scheduled;
        }
        #endregion // C'tor / D'tor

        #region BaseDBMessage
        internal override void Run()
        {
            try
            {
                RILCommonDebug.DBG("ClearEvents");
                // A scheduled run never reads _until or _path; they only matter for unscheduled
                // clears.
                if (_scheduled)
                {
                    BaseDB<BackupDB>.Instance.LimitPanelEventsAndMessages();
                }
                else
                {
                    BaseDB<BackupDB>.Instance.ClearPanelEventsAndMessages(_until, _path);
                }
            }
            catch (Exception exc)
            {
                RILCommonDebug.ErrorLog(exc);
                DB.RestartDb = true;
            }
        }
        #endregion // BaseDBMessage

        #region Private data
        /// <summary>
        /// Date passed to ClearPanelEventsAndMessages; it is not read when _scheduled is true.
        /// </summary>
        private readonly DateTime _until;
        private readonly string _path;
        private readonly bool _scheduled;
        #endregion Private data
    }
}
