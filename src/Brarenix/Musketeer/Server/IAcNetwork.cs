/*
 * Declares the contract for one network of panels. Callers hand it work through the Add methods,
 * drive its polling with StartPooling, StopPooling and Pool, and get answers and state changes
 * back through its events. It also inherits INetworkBase and IDisposable, so any implementation
 * must meet that base contract as well and be released with Dispose.
 */
using Brarenix.Musketeer.Server.Messages.Protocol;
using System;
using System.Collections.Generic;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Server
{
    internal interface IAcNetwork : INetworkBase, IDisposable
    {
        //*********************** Events ************************
        event EventHandler<AnswerAck80EventArgs> AnswerAck80;
        event EventHandler<AnswerEventsEventArgs> AnswerEvents;
        event EventHandler<AnswerFirmVerEventArgs> AnswerFirmVer;
        event EventHandler<AnswerFirmwareEventArgs> AnswerFirmwareAck;
        event EventHandler<AnswerTimeEventArgs> AnswerTime;
        event EventHandler<AnswerUsersStatusEventArgs> AnswerUsersStatus;
        event EventHandler<EventNumChangedEventArgs> EventNumChanged;
        event EventHandler<FirmwareProgrammingEventArgs> FirmwareProgrammingStatus;
        event EventHandler<LinkedMessageFinishedEventArgs> LinkedMessageFinished;
        /// <summary>
        /// Shares its argument type with FirmwareProgrammAC825ExtensionsState, so one handler
        /// method can be attached to both events.
        /// </summary>
        event EventHandler<ManualOperationStateEventArgs> ManualOperationState;
        /// <summary>
        /// Carries plain EventArgs, so subscribers get no detail beyond the sender.
        /// </summary>
        event EventHandler<EventArgs> NetworkFailed;
        event EventHandler<PanelDetectedEventArgs> PanelDetected;
        event EventHandler<SearchExtensionManualEventArgs> _ehSearchExtensionManual;
        event EventHandler<PanelFailedEventArgs> PanelFailed;
        /// <summary>
        /// The full namespace ties the argument to the BrarenixSystemEventArgs type, even if
        /// another imported namespace also declares an EntityEventArgs.
        /// </summary>
        event EventHandler<Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.EntityEventArgs> PanelFailCanceled;
        /// <summary>
        /// Uses the same argument type as StatusChanged below, so a handler can tell the two apart
        /// only by which event it was attached to.
        /// </summary>
        event EventHandler<StatusChangedEventArgs> PanelStatusChanged;
        /// <summary>
        /// The network's own status changed (eNetworkStatus).
        /// </summary>
        event EventHandler<StatusChangedEventArgs> StatusChanged;
        event EventHandler<TimeOutNowEventArgs> TimeOutNow;
        event EventHandler<TransportStateEventArgs> TransportState;
        event EventHandler<Brarenix.Musketeer.Shared.BrarenixSystemEventArgs.FullUploadEventArgs> FullUploadStatus;
        event EventHandler<EventArgs> PanelsUpdated;
        event EventHandler<ManualOperationStateEventArgs> FirmwareProgrammAC825ExtensionsState;

        //************************ Properties *****************
        BaseNetworkInfo Info { get; set; }
        IEnumerable<IPanel> Panels { get; }
        long DownloadsNum { get; }
        int UpgradePanels { get; }
        long UpgradeMessages { get; }
        long TotalUpgradeMessages { get; }
        IPanel this[int id] { get; }
        ConnectionStatistics ConnectionStatistics { get; }

        //*********************** Methods ***********************
        void UpdateTimeDate();
        void StopPooling(bool p);
        void StartPooling();
        void AddGlobalAntipass(GlobalAntipUserSlotInfo info);
        bool AddMessage(DownloadInfo dwn);
        /// <summary>
        /// Batch form of AddMessage: it takes an array of DownloadInfo and returns one bool for the
        /// whole batch.
        /// </summary>
        bool AddMessages(DownloadInfo[] dwn);
        bool AddFirmwareRequest(int pnlid, bool isdouble, eACType eACType);
        bool AddSearchExtensionManualRequset(int pnlid);
        /// <summary>
        /// C# takes optional defaults from the declared type at the call site. Calls made through
        /// this interface therefore get automatic = false whatever default an implementation
        /// declares.
        /// </summary>
        bool AddUpdateTime(int pnlid, bool automatic = false);
        bool AddRequestTime(int pnlid);
        bool AddManualOperation(ManualOperaionInfo manual, int pnlid);
        bool AddRequestUserStatus(int pnlid, int[] usrs, bool savetodb = false);
        bool AddFullAreaMessage(int pnlid, byte subgrp, bool full, AccAreaInfo acc);
        bool AddFirmwareUpgrade(int pnlid, string firmware);
        bool AddFirmwareUpgradeExtensions(int pnlid, string firmware, int[] extIds, string frmwareVersion);
        void AddConfigurationModeAC825(bool conf);
        void ChangeLanguage(LanguageChangedEventArgs args);
        void ReadIniSettings();
        void UpdatePanel(BasePanelInfo info);
        string GetStatus();
        void Pool();
    }
}
