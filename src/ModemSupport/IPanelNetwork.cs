using System;
using System.Collections.Generic;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace ModemSupport
{
    /// <summary>
    /// Network controller class.
    /// </summary>
    internal interface IPanelNetwork : INetworkBase, IDisposable
    {
        /// <summary>
        /// Raises when answered ack 80.
        /// </summary>
        event EventHandler<AnswerAck80EventArgs> AnswerAck80;

        /// <summary>
        /// Raises when answered events
        /// </summary>
        event EventHandler<AnswerEventsEventArgs> AnswerEvents;

        /// <summary>
        /// Raises when answered firm version
        /// </summary>
        event EventHandler<AnswerFirmVerEventArgs> AnswerFirmVer;

        /// <summary>
        /// Raises when got answer acknowledge of firmware programming command
        /// </summary>
        event EventHandler<AnswerFirmwareEventArgs> AnswerFirmwareAck;

        /// <summary>
        /// Raises when answered time.
        /// </summary>
        event EventHandler<AnswerTimeEventArgs> AnswerTime;

        /// <summary>
        /// Raises when answered users status message.
        /// </summary>
        event EventHandler<AnswerUsersStatusEventArgs> AnswerUsersStatus;

        /// <summary>
        /// Raises when number of events has changed
        /// </summary>
        event EventHandler<EventNumChangedEventArgs> EventNumChanged;

        /// <summary>
        /// Raises when firmware programming status
        /// </summary>
        event EventHandler<FirmwareProgrammingEventArgs> FirmwareProgrammingStatus;

        /// <summary>
        /// Raises when done to send all procol messages in linked message.
        /// </summary>
        event EventHandler<LinkedMessageFinishedEventArgs> LinkedMessageFinished;

        /// <summary>
        /// Raises when started manual operation.
        /// </summary>
        event EventHandler<ManualOperationStateEventArgs> ManualOperationState;

        /// <summary>
        /// Raises when network got disconnected.
        /// </summary>
        event EventHandler<EventArgs> NetworkFailed;

        /// <summary>
        /// Raises when new panel detected.
        /// </summary>
        event EventHandler<PanelDetectedEventArgs> PanelDetected;

        /// <summary>
        /// Raises when got answer of extension manual search
        /// </summary>
        event EventHandler<SearchExtensionManualEventArgs> _ehSearchExtensionManual;

        /// <summary>
        /// Raises when panel communication has failed.
        /// </summary>
        event EventHandler<PanelFailedEventArgs> PanelFailed;

        /// <summary>
        /// Raises when panel has canceled.
        /// </summary>
        event EventHandler<EntityEventArgs> PanelFailCanceled;

        /// <summary>
        /// Raises when panel status has changed.
        /// </summary>
        event EventHandler<StatusChangedEventArgs> PanelStatusChanged;

        /// <summary>
        /// Raises when panel communication time out has finished.
        /// </summary>
        event EventHandler<TimeOutNowEventArgs> TimeOutNow;

        /// <summary>
        /// Raises when got message fron transport.
        /// </summary>
        event EventHandler<TransportStateEventArgs> TransportState;

        /// <summary>
        /// Raise when full upload did be run.
        /// </summary>
        event EventHandler<FullUploadEventArgs> FullUploadStatus;

        /// <summary>
        /// Raises when panels added or Removed.
        /// </summary>
        event EventHandler<EventArgs> PanelsUpdated;

        /// <summary>
        /// Firmware programming AC825 extensions state event
        /// </summary>
        event EventHandler<ManualOperationStateEventArgs> FirmwareProgrammAC825ExtensionsState;

        /// <summary>
        /// Gets or sets the information of network.
        /// </summary>
        /// <value>Network information.</value>
        BaseNetworkInfo Info { get; set; }

        /// <summary>
        /// Gets panels enumerator.
        /// </summary>
        /// <value>The panels enumerator.</value>
        IEnumerable<IPanel> Panels { get; }

        /// <summary>
        /// Gets downloads num.
        /// </summary>
        /// <value>The downloads num.</value>
        long DownloadsNum { get; }

        /// <summary>
        /// Gets number of panels that in upgrade state.
        /// </summary>
        /// <value>Value of upgrade ACs.</value>
        int UpgradePanels { get; }

        /// <summary>
        /// Gets total amount of upgrade messages.
        /// </summary>
        /// <value>Value of messages count.</value>
        long UpgradeMessages { get; }

        /// <summary>
        /// Gets the messages that network panels has to do.
        /// </summary>
        /// <value>Value of messages count.</value>
        long TotalUpgradeMessages { get; }

        /// <summary>
        /// Gets the panel with index.
        /// </summary>
        /// <param name="index">Panel index.</param>
        /// <returns>Return AccessPanel.</returns>
        IPanel this[int index] { get; }

        /// <summary>
        /// Gets connection statistics.
        /// </summary>
        ConnectionStatistics ConnectionStatistics { get; }

        /// <summary>
        /// Updates the time date.
        /// </summary>
        void UpdateTimeDate();

        /// <summary>
        /// Stops the pooling.
        /// </summary>
        /// <param name="pauseAfter">If set to <c>true</c> [pause after].</param>
        void StopPooling(bool pauseAfter);

        /// <summary>
        /// Starts the pooling.
        /// </summary>
        void StartPooling();

        /// <summary>
        /// Unlike the other Add methods on this interface, this one returns nothing, so a caller
        /// gets no result telling whether the global antipassback entry was queued. Any check that
        /// it took effect has to come from the raised events or from later panel state. The
        /// parameter is named limit but is typed as a user slot info; go by the type.
        /// </summary>
        void AddGlobalAntipass(GlobalAntipUserSlotInfo limit);

        /// <summary>
        /// Adds the download.
        /// </summary>
        /// <param name="info">ac download info.</param>
        /// <returns>Reurn boolean.</returns>
        bool AddMessage(DownloadInfo info);

        /// <summary>
        /// Adds the download.
        /// </summary>
        /// <param name="info">ac download info.</param>
        /// <returns>Reurn boolean.</returns>
        bool AddMessages(DownloadInfo[] info);

        /// <summary>
        /// Adds the firmware request.
        /// </summary>
        /// <param name="num">number of ac.</param>
        /// <param name="updateMode">if set to <c>true</c> [update mode].</param>
        /// <returns>Return boolean.</returns>
        bool AddFirmwareRequest(int num, bool updateMode, eACType acType);

        /// <summary>
        /// Sends commands to ask for extension manual.
        /// </summary>
        /// <param name="num">number of ac.</param>
        /// <returns>Return boolean.</returns>
        bool AddSearchExtensionManualRequset(int num);

        /// <summary>
        /// Adds the update time.
        /// </summary>
        /// <param name="num">number of ac.</param>
        /// <param name="withDate">if set to true with date.</param>
        /// <returns>Return boolean.</returns>
        bool AddUpdateTime(int num, bool withDate);

        /// <summary>
        /// Adds the request time.
        /// </summary>
        /// <param name="num">number of ac.</param>
        /// <returns>Return boolean.</returns>
        bool AddRequestTime(int num);

        /// <summary>
        /// Adds the manual operation.
        /// </summary>
        /// <param name="info">manual operation info.</param>
        /// <param name="num">number of ac.</param>
        /// <returns>Return boolean.</returns>
        bool AddManualOperation(ManualOperaionInfo info, int num);

        /// <summary>
        /// Adds the request user status.
        /// </summary>
        /// <param name="num">The number of AC.</param>
        /// <param name="cardNumbers">The card numbers.</param>
        /// <param name="isRequestFromSlots">True in case request started from Slots place</param>
        /// <returns>
        /// is succeed
        /// </returns>
        bool AddRequestUserStatus(int num, int[] cardNumbers, bool isRequestFromSlots);

        /// <summary>
        /// Adds the full area message.
        /// </summary>
        /// <param name="num">number of ac</param>
        /// <param name="reason">reason</param>
        /// <param name="isProhibited">isProhibited</param>
        /// <param name="accAreaDetails">User area details</param>
        /// <returns>Return boolean.</returns>
        bool AddFullAreaMessage(int num, byte reason, bool isProhibited, AccAreaInfo accAreaDetails);

        /// <summary>
        /// Adds the firmware upgrade.
        /// </summary>
        /// <param name="spocNum">The spoc num.</param>
        /// <param name="filename">The filename.</param>
        /// <returns>Returns bool.</returns>
        bool AddFirmwareUpgrade(int spocNum, string filename);

        /// <summary>
        /// Adds the firmware upgrade extensions.
        /// </summary>
        /// <param name="spocNum">The spoc num.</param>
        /// <param name="filename">The filename.</param>
        /// <param name="ExtenstionsAdress">The adress of the ac extension</param>
        /// <param name="isNeedThroughAdress">If true, send extensions through adress</param>
        /// <returns>
        /// Returns bool.
        /// </returns>
        bool AddFirmwareUpgradeExtensions(int spocNum, string filename, int[] ExtenstionsAdress, string isNeedThroughAdress);

        /// <summary>
        /// Adds the add config mode ac.
        /// </summary>
        /// <param name="addFlag">As bool</param>
        void AddConfigurationModeAC825(bool addFlag);

        /// <summary>
        /// Changes the language.
        /// </summary>
        /// <param name="info">The LanguageChanged info.</param>
        void ChangeLanguage(LanguageChangedEventArgs info);

        /// <summary>
        /// Reads the ini settings.
        /// </summary>
        void ReadIniSettings();

        /// <summary>
        /// This takes a BasePanelInfo and returns nothing, so a caller cannot tell from the call
        /// whether a matching panel was found or changed. The Panels enumeration, the indexer or
        /// the PanelsUpdated and PanelStatusChanged events are the only visible ways to observe the
        /// result.
        /// </summary>
        void UpdatePanel(BasePanelInfo e);

        /// <summary>
        /// Gets the status of network.
        /// </summary>
        /// <returns>Status string.</returns>
        string GetStatus();

        /// <summary>
        /// Poll.
        /// </summary>
        void Pool();
    }
}
