/*
 * Wraps a network event, with its sender, its event arguments and the operation that raised it, as
 * a message with a priority. The constructor maps the operation to Priority: 10 for a wrong-type
 * detection, 100 for the listed received-data and completion operations, and 300 for status
 * changes and the timeout. The three values are kept read-only, and ToString names the type and
 * the operation.
 */
using System;

namespace Brarenix.Musketeer.Server.Messages
{
    internal sealed class BaseHlxNetworkMessage : BaseMessage
    {
        #region C'tor / D'tor
        internal BaseHlxNetworkMessage(object sender, EventArgs args, HlxNetworkOperation opr)
        {
            objSender = sender;
            eeaArgs = args;
            oprOperation = opr;

            // The switch has no default branch, so any operation not named in a case leaves
            // Priority as this constructor found it.
            switch(oprOperation)
            {
                case HlxNetworkOperation.WrongTypeDetected:
                    Priority = 10;
                    break;
                case HlxNetworkOperation.AcknowledgeReceived:
                case HlxNetworkOperation.AutomationConfigurationReceived:
                case HlxNetworkOperation.AutomationKeyOptionReceived:
                case HlxNetworkOperation.EnrollingReceived:
                case HlxNetworkOperation.EraseEndedReceived:
                case HlxNetworkOperation.GlobalCommunicationSettingsReceived:
                case HlxNetworkOperation.GPRSSettingsReceived:
                case HlxNetworkOperation.InstallerCodeReceived:
                case HlxNetworkOperation.MessagesConfigurationReceived:
                case HlxNetworkOperation.PanelInformationReceived:
                case HlxNetworkOperation.RSSIReceived:
                case HlxNetworkOperation.SystemStatusReceived:
                case HlxNetworkOperation.WrongBlockReceived:
                case HlxNetworkOperation.WrongDateReceived:
                case HlxNetworkOperation.ZoneInformationReceived:
                case HlxNetworkOperation.CommunicationNumbersAndCodesReceived:
                case HlxNetworkOperation.SecurityConfigurationReceived:
                case HlxNetworkOperation.LinkedMessageFinished:
                case HlxNetworkOperation.EventsReceived:
                case HlxNetworkOperation.KeepAliveStatusReceived:
                case HlxNetworkOperation.SystemBypassStatusReceived:
                    Priority = 100;
                    break;
                // The status-change and timeout operations share the largest value set here, 300;
                // how Priority is used is decided outside this class.
                case HlxNetworkOperation.SearchStatusChanged:
                case HlxNetworkOperation.StatusChanged:
                case HlxNetworkOperation.TimeoutNow:
                case HlxNetworkOperation.DownloadStatusChanged:
                    Priority = 300;
                    break;
            }
        }
        #endregion C'tor / D'tor

        #region Properties
        /// <summary>
        /// Sender and Args return the stored references exactly as given, including null.
        /// </summary>
        internal object Sender { get { return objSender; } }
        internal EventArgs Args { get { return eeaArgs; } }
        internal HlxNetworkOperation Operation { get { return oprOperation; } }
        #endregion Properties

        #region Data
        readonly private object objSender;
        readonly private EventArgs eeaArgs;
        readonly private HlxNetworkOperation oprOperation;
        #endregion Data

        public override string ToString()
        {
            // Gives, for example, "BaseHlxNetworkMessage StatusChanged".
            return GetType().Name + " " + Operation;
        }
    }
}
