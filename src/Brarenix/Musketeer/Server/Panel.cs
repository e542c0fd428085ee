/*
 * Adapts the generic panel base to access-control panels. The Info setter moves the change
 * handlers from the old PanelInfo to the new one, then replays any enabled or status change and
 * rebuilds the components when the hardware fields differ. The Update methods reload the doors,
 * inputs, readers and outputs from ServerDatabase by panel ID, logging failures instead of
 * throwing. Push drops messages while pushing is suppressed, SaveStatus throttles status saves by
 * elapsed time, and CalculateMessages recounts the queued messages under the queue lock.
 */
using Licensing3;
using Resources;
using Brarenix.Musketeer.Server.Messages;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using System;
using System.ComponentModel;

namespace Brarenix.Musketeer.Server
{
  [LicenseProvider(typeof (LicenseKeyProvider))]
  public sealed class Panel : PanelBase<PanelInfo, NetworkInfo, BaseAcProtocolMessage>
  {
    /// <summary>
    /// SaveStatus and SetSkipAfterFirmwareUpdate use the literal values 1, 3 and 1000 rather than
    /// these constants.
    /// </summary>
    private const int StatusSaveShortIntervalSeconds = 1;
    private const int StatusSaveIntervalSeconds = 3;
    private const int SkipAfterFirmwareUpdateCount = 1000;
    /// <summary>
    /// While true, Push discards every message it is given.
    /// </summary>
    private bool pushSuppressed;
    private bool statusSaveImmediate;
    private bool statusReported;
    private bool messagesRefreshNeeded;

    internal bool Removed { private get; set; }

    /// <summary>
    /// Whether the network has cameras, and whether the panel's camera A or B records now.
    /// </summary>
    internal bool HasCamera { get; set; }

    internal bool CameraARecordingNow { get; set; }

    internal bool CameraBRecordingNow { get; set; }

    internal Panel(PanelInfo pi, GetNetInfo<NetworkInfo> getNetInfo)
      : base(pi, getNetInfo)
    {
    }

    public override PanelInfo Info
    {
      get => this.pliInfo;
      set
      {
        // When this check returns true, the assignment is ignored and the previous Info stays.
        if (CryptoHelper.IsEnabled(1212))
          return;
        // Unhooking the old object stops its events from reaching this panel after the swap.
        if (this.pliInfo != null)
        {
          this.pliInfo.EnabledChanged -= new EventHandler<EventArgs>(this.OnEnabledChanged);
          this.pliInfo.StatusChanged -= new EventHandler<EntityStatusChangedEventArgs>(this.OnStatusChanged);
        }
        // The previous value is kept so it can be compared with the new one once the swap is done.
        PanelInfo pliInfo = this.pliInfo;
        this.pliInfo = value;
        // The new value must not be null, since subscribing to its events would throw.
        this.pliInfo.EnabledChanged += new EventHandler<EventArgs>(this.OnEnabledChanged);
        this.pliInfo.StatusChanged += new EventHandler<EntityStatusChangedEventArgs>(this.OnStatusChanged);
        // The first assignment raises no change notifications; the handlers were only just
        // attached.
        if (pliInfo == null)
          return;
        // Replays differences as events from the new object. For example, an old bEnabled of false
        // and a new one of true call OnEnabledChanged once.
        if (pliInfo.bEnabled != this.pliInfo.bEnabled)
          this.OnEnabledChanged((object) this.pliInfo, new EventArgs());
        if (pliInfo.wStatus != this.pliInfo.wStatus)
          this.OnStatusChanged((object) this.pliInfo, new EntityStatusChangedEventArgs(pliInfo.wStatus));
        // Components are rebuilt only if the AC type, the IODO board flag or the double-panel flag
        // changed.
        if (pliInfo.wACType == this.pliInfo.wACType && pliInfo.wIODOBoardExist == this.pliInfo.wIODOBoardExist && pliInfo.bDoublePanel == this.pliInfo.bDoublePanel)
          return;
        this.UpdatePanelComponenets();
      }
    }

    private bool IsPushSuppressed() => this.pushSuppressed;

    internal void SetPushSuppressed(bool value) => this.pushSuppressed = value;

    public override bool SaveStatus
    {
      get
      {
        TimeSpan timeSpan = DateTime.Now - this.dLastSavingStatus;
        // && binds tighter than ||. At 2 s since the last save, the result is true only if
        // bSaveStatusImmediately is set or statusSaveImmediate is set (2 ≥ 1). At 3 s or more it
        // is always true.
        return this.bSaveStatusImmediately || timeSpan.TotalSeconds >= 3.0 || this.IsStatusSaveImmediate() && timeSpan.TotalSeconds >= 1.0;
      }
    }

    internal bool IsStatusSaveImmediate() => this.statusSaveImmediate;

    internal void SetStatusSaveImmediate(bool value) => this.statusSaveImmediate = value;

    internal bool IsStatusReported() => this.statusReported;

    internal void SetStatusReported(bool value) => this.statusReported = value;

    internal bool IsMessagesRefreshNeeded() => this.messagesRefreshNeeded;

    internal void SetMessagesRefreshNeeded(bool value) => this.messagesRefreshNeeded = value;

    internal override void Push(BaseAcProtocolMessage msg)
    {
      // Suppressed messages are dropped, not held back for later.
      if (this.IsPushSuppressed())
        return;
      base.Push(msg);
    }

    public override void UpdateDoors()
    {
      try
      {
        // On failure the exception is logged and the previous Doors value remains; the other
        // Update methods follow the same pattern.
        this.Doors = ServerDatabase.Instance.GetDoorsByPanel(((BaseEntityInfo) this.pliInfo).ID);
      }
      catch (Exception ex)
      {
        RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(11664), CryptoHelper.LookupString(89090));
      }
    }

    public override void UpdateInputs()
    {
      try
      {
        this.Inputs = ServerDatabase.Instance.GetInputsByPanel(((BaseEntityInfo) this.pliInfo).ID);
      }
      catch (Exception ex)
      {
        RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(11790), CryptoHelper.LookupString(89090));
      }
    }

    public override void UpdateReaders()
    {
      try
      {
        this.Readers = ServerDatabase.Instance.GetReadersByPanel(((BaseEntityInfo) this.pliInfo).ID);
      }
      catch (Exception ex)
      {
        RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(11818), CryptoHelper.LookupString(89090));
      }
    }

    /// <summary>
    /// Intentionally empty override.
    /// </summary>
    public override void StatusImmediatelyEnable()
    {
    }

    public override void UpdateOutputs()
    {
      try
      {
        this.Outputs = ServerDatabase.Instance.GetOutputsByPanel(((BaseEntityInfo) this.pliInfo).ID);
      }
      catch (Exception ex)
      {
        RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(11848), CryptoHelper.LookupString(89090));
      }
    }

    /// <summary>
    /// While iSkip is set to 1000, the base class skips this many operations after a firmware
    /// update.
    /// </summary>
    internal override void SetSkipAfterFirmwareUpdate() => this.iSkip = 1000;

    internal override void CalculateMessages()
    {
      // Unless this check passes, the counters keep their old values.
      if (!CryptoHelper.IsEnabled(1216))
        return;
      // Resetting first makes this a full recount rather than an increment.
      this.UpgradeMessages = 0L;
      this.SetPendingUpgradeCount(0L);
      this.DownloadsNum = 0L;
      // The queue is enumerated under objQueueLock, so other code taking the same lock cannot
      // change it mid-count.
      lock (this.objQueueLock)
      {
        foreach (BaseAcProtocolMessage listOfMessage in this.ListOfMessages)
        {
          // Example: a linked FirmwareProgrammingMessage with TotalMessageCount 50 and
          // MessageNumber 10, another linked message with MessageNumber 4, and two plain messages
          // give a pending count of 50, UpgradeMessages 10 and DownloadsNum 6.
          if (listOfMessage is LinkedMessage linkedMessage)
          {
            if (listOfMessage is FirmwareProgrammingMessage restartMessage)
            {
              this.SetPendingUpgradeCount(this.GetPendingUpgradeCount() + restartMessage.TotalMessageCount);
              this.UpgradeMessages += restartMessage.MessageNumber;
            }
            else
              this.DownloadsNum += linkedMessage.MessageNumber;
          }
          else
            ++this.DownloadsNum;
        }
      }
    }

    /// <summary>
    /// LicenseManager.Validate throws if no valid license is found, which makes the type fail to
    /// initialize.
    /// </summary>
    static Panel() => LicenseManager.Validate(typeof (Panel));
  }
}
