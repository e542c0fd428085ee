/*
 * Queues incoming requests for an 825 network's panels, reports connection status and runs a
 * background loop that keeps the network connected. Most request methods first process the panel
 * messages for the target hardware id, then add a protocol message to the network queue. Pool
 * calls StartPolling only when IsPoolingActive is true. PollLoop sets that flag to false while it
 * runs and calls ConnectPanel or Pooling once a second. When it exits it sets the flag back to
 * true and cancels and clears the shared CancellationTokenSource, so a later Pool call can start a
 * fresh task. Enabled UpdatePanelMessage entries queued by UpdatePanel also make the loop try to
 * connect.
 */
namespace Ac825Panels
{
  using AccessControlNetworks;
  using App.Access.TimeSync;
  using IdleCommands;
  using Brarenix.Musketeer.Server;
  using Brarenix.Musketeer.Server.Messages;
  using Brarenix.Musketeer.Server.Messages.Protocol825;
  using Brarenix.Musketeer.Shared.ACEntities;
  using Brarenix.Musketeer.Shared.RILShared;
  using System;
  using System.Linq;
  using System.Text;
  using System.Threading;
  using System.Threading.Tasks;

  /// <summary>
  /// Class to handle 825 network info
  /// </summary>
  internal sealed partial class Ac825PanelNetwork : PanelNetworkBase<BaseAc825ProtocolMessage, Ac825NetworkInfo, Ac825PanelController, BasePanelInfo, Ac825ByteBuffer>
  {
    #region Methods
    #region In Message
    /// <summary>
    /// Queues an idle message that carries the last-checked time, after first processing the
    /// messages already held for that panel.
    /// </summary>
    public bool RequestFullUpload(DateTime dlastChecked, int IdHardware)
    {            
      RILCommonDebug.DBG("ACUnits", false);

      this.ProcessPanelMessagesFor(IdHardware);      

      return ((NetworkBase<BaseAc825ProtocolMessage, Ac825NetworkInfo, Ac825ByteBuffer>)this).AddMessage(new IdleProtocolMessage(0, Info.ID, dlastChecked, IdHardware));
    }

    /// <summary>
    /// Unlike the DateTime overload, this one queues a GetFullUploadMessage for the given panel id
    /// rather than an idle message.
    /// </summary>
    public bool RequestFullUpload(int uPanelId, int IdhardWare)
    {
      RILCommonDebug.DBG("ACUnits", false);

      this.ProcessPanelMessagesFor(IdhardWare);

      return ((NetworkBase<BaseAc825ProtocolMessage, Ac825NetworkInfo, Ac825ByteBuffer>)this).AddMessage(new GetFullUploadMessage(0, Info.ID, uPanelId, IdhardWare));
    }

    /// <summary>
    /// Add message to update firmware based on specific product group
    /// </summary>
    /// <param name="IdHardware">The panel id</param>
    /// <param name="strFilePath">The bin file path</param>
    public override bool AddFirmwareUpgrade(int IdHardware, string strFilePath)
    {
      RILCommonDebug.DBG("CodeUpgrade", false);

      this.ProcessPanelMessagesFor(IdHardware);
      // There is no try here and the indexer is not guarded, so an IdHardware missing from the
      // dictionary throws KeyNotFoundException to the caller. AddGlobalAntipass checks ContainsKey
      // first instead.
      this.GetPanelsById()[IdHardware].SetSkipCounter(-1);
      return ((NetworkBase<BaseAc825ProtocolMessage, Ac825NetworkInfo, Ac825ByteBuffer>)this).AddMessage(new FirmwareStartMessage(0, Info.ID, strFilePath, IdHardware));
    }

    /// <summary>
    /// The product ids and firmware version go straight into a FullDownloadMessage. Unlike
    /// AddFirmwareUpgrade, this method leaves the panel's skip counter unchanged.
    /// </summary>
    public override bool AddFirmwareUpgradeExtensions(int IdHardware, string strFilePath, int[] iProductId, string strFirmwareVersion)
    {
      RILCommonDebug.DBG("CodeUpgrade", false);

      this.ProcessPanelMessagesFor(IdHardware);
      return ((NetworkBase<BaseAc825ProtocolMessage, Ac825NetworkInfo, Ac825ByteBuffer>)this).AddMessage(new FullDownloadMessage(0, Info.ID, strFilePath, IdHardware, iProductId, strFirmwareVersion));
    }
    #region UDP Panel

    public override void AddGlobalAntipass(GlobalAntipUserSlotInfo tGlo)
    {
      try
      {
        RILCommonDebug.DBG("ACUnits", false);

        this.ProcessPanelMessagesFor(tGlo.PanelIdHardware);

        // If the panel id is unknown, the slot is silently dropped. Any exception is logged rather
        // than thrown.
        if (this.GetPanelsById().ContainsKey(tGlo.PanelIdHardware))
        {
          this.GetPanelsById()[tGlo.PanelIdHardware].AddAntipassSlot(tGlo);
        }
      }
      catch (Exception exp)
      {
        Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(exp, true);
      }
    }

    #endregion UDP Panel

    #region Panels
    public override void UpdatePanel(BasePanelInfo panelInfo)
    {
      try
      {
        RILCommonDebug.DBG("ACUnits", false);

        // A null panel info returns without queuing anything or taking the lock.
        if (panelInfo == null)
          return;

        // Adding the message and processing the pending list happen under one lock, so another
        // thread cannot process the list between the two steps.
        lock (syncLock)
        {
          RILCommonDebug.DBG("Update panel info TO PANEL " + Standards.ToString(panelInfo, 0), false);
          this.GetPendingMessages().Add(new UpdatePanelMessage(panelInfo));

          this.ProcessPanelMessages();
        }
      }
      catch (Exception exp)
      {
        Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(exp, true);
      }
    }
    #endregion Panels

    #region Lp
    /// <summary>
    /// Update the panels timedate
    /// </summary>
    /// <returns> </returns>
    public override void UpdateTimeDate()
    {
      try
      {
        lock (this.PanelPoolingLock())
        {
          Ac825PanelController panel;

          // Only the single controller stored under the 825 hardware id gets the time. If it is
          // absent, the method returns without setting dLastTimeUpdate.
          if (!this.GetPanelsById().TryGetValue((int)Ac825PanelInfo.IdHardware825, out panel))
            return;

          if (panel.IsReadyForFirmware())
          {
            // The panel's stored offset in ticks plus the network daylight offset gives the time
            // to send. For example, an offset of 2 hours plus a 1-hour daylight span sends 3
            // hours.
            var timespan = new TimeSpan(panel.Info.lTimespanTicks);

            if (Info.NetworkDaylight != null)
              timespan = timespan.Add(Info.NetworkDaylight.GetTimespan());

            var msg = new UpdateTimeDateMessage(0, Info.ID, panel.Info.IdHardware, timespan, true);

            panel.Push(msg);
          }
          // This is stamped whether or not the panel was ready, so a panel that is not ready is
          // not retried before the next scheduled update.
          this.dLastTimeUpdate = DateTime.Now;
        }
      }
      catch (Exception exp)
      {
        Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(exp, true);
      }
    }
    #endregion Lp
    #endregion In Message

    #region Out Message
    /// <summary>
    /// Get the key status of the panel
    /// </summary>
    /// <returns></returns>
    public override string GetStatus()
    {
      try
      {
        RILCommonDebug.DBG("ACUnits", false);

        // The base status text is extended with a connection line and listener lines, each shown
        // only when that object exists.
        var sb = new StringBuilder(base.GetStatus());

        if (conConnection != null)
        {
          sb.AppendFormat(" Network connected: {0}\r\n", conConnection.Connected);
        }

        if (portListener != null)
        {
          sb.AppendFormat(" Panel connected: {0}\r\n", portListener.Connected);
          sb.AppendFormat(" Listen: {0}\r\n", portListener.IsListen);
          sb.AppendFormat(" Port: {0}\r\n", portListener.Port);
        }

        return sb.ToString();
      }
      catch (Exception exp)
      {
        RILCommonDebug.ErrorLog(exp, true);
        // Any failure while building the text is logged and reported as this fixed string instead
        // of a partial status.
        return "No Connection";
      }
    }
    #endregion Out Message

    #region Threading
    /// <summary>
    /// Get the cancellationSource member
    /// </summary>
    private CancellationTokenSource GetCancellationSource()
    {
      return this.cancellationSource;
    }

    /// <summary>
    /// Set the cancellationSource member
    /// </summary>
    private void SetCancellationSource(CancellationTokenSource value)
    {
      this.cancellationSource = value;
    }

    /// <summary>
    /// Start Pooling thread
    /// </summary>
    private void StartPolling()
    {
      // Creating the source under panelsLock means two close calls cannot both start a loop,
      // because the second sees a non-null source and returns.
      lock (panelsLock)
      {
        if (this.GetCancellationSource() != null)
          return;

        this.SetCancellationSource(new CancellationTokenSource());          
      }

      Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.DBG(string.Format("Start thread for Network {0} {1}", Info.ID, Info.tDesc), false);

      // The task is not awaited. Its token comes from the source just stored, and StopPollingTask
      // cancels that same source.
      Task.Run(RunPollLoop, this.GetCancellationSource().Token).ConfigureAwait(false);
    }

    /// <summary>
    /// Method to run contious call on thread
    /// </summary>
    /// <param name="cancellationToken">The cancellation token</param>
    private void PollLoop(CancellationToken cancellationToken)
    {
      // While the loop runs the flag is false, which makes Pool skip StartPolling.
      this.IsPoolingActive = false;

      try
      {
        Ac825PanelController panel;

        // Without the 825 controller the loop never runs. The finally block still resets the flag
        // and stops the task.
        if (!this.GetPanelsById().TryGetValue((int)Ac825PanelInfo.IdHardware825, out panel))
          return;

        while (Enabled)
        {
          // To cancel as soon as possible
          cancellationToken.ThrowIfCancellationRequested();

          // A disconnected network is reconnected only when there is a reason to: pending
          // downloads, an enabled panel, or a queued enabled 825 panel update. Otherwise Pooling
          // runs, even while disconnected.
          if (this.Connected == false && (panel.HasPendingDownloads() || panel.Info.bEnabled || this.GetPendingMessages().Any(msg => msg is UpdatePanelMessage && ((UpdatePanelMessage)msg).Info is Ac825PanelInfo && ((UpdatePanelMessage)msg).Info.bEnabled)))
          {
            ConnectPanel();
          }
          else
          {
            Pooling();
          }

          Thread.Sleep(1000);
        }
      }
      catch (OperationCanceledException)
      {
        // no worry
      }
      catch (Exception exp)
      {
        Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(exp, true);
      }
      finally
      {
        // Resetting the flag and stopping the task in finally lets the next Pool call restart
        // polling after a normal exit, a cancellation or an error.
        this.IsPoolingActive = true;

        StopPollingTask();
      }
    }

    /// <summary>
    /// Stop Pooling thread
    /// </summary>
    private void StopPollingTask()
    {
      try
      {
        if (this.GetCancellationSource() == null)
          return;

        Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.DBG(string.Format("Stop thread for Network {0} {1}", Info.ID, Info.tDesc), false);

        // The source is cancelled before it is disposed and then set to null. The null is what
        // lets StartPolling create a new source.
        this.GetCancellationSource()?.Cancel();
        this.GetCancellationSource()?.Dispose();
        this.SetCancellationSource(null);
      }
      catch (Exception exp)
      {
        Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(exp, true);
      }
    }

    /// <summary>
    /// Call every pooling time -
    /// start the pooling thread if needed
    /// </summary>
    public override void Pool()
    {
      if (this.IsPoolingActive == false)
      {
      }
      else
      {
        StartPolling();
      }
    }
    #endregion

    #region Network
    private void ConnectPanel()
    {
      try
      {
        RILCommonDebug.DBG(string.Format("Open connection for network {0}", Info.ID), false);

        if (!this.Enabled)
        {
          this.Close();

          RILCommonDebug.DBG(string.Format("Open connection for network {0} is disabled", Info.ID), false);

          return;
        }
        else if (Connected)
        {
          RILCommonDebug.DBG(string.Format("Open connection for network {0} is alreay open!", Info.ID), false);
          bool hadTransaction = this.TryStartListener();

          if (!hadTransaction)
          {
            RILCommonDebug.DBG(string.Format("Open connection for network {0} is quit from main loop because there is no message", Info.ID), false);
          }
          return;
        }
        else
        {
          RILCommonDebug.DBG(string.Format("Open connection for network {0} try establish connection", Info.ID), false);

          // The counter increases on every connect attempt and is reset only in the failure branch
          // below. On the eleventh attempt since the last reset it reaches 11, which passes the
          // check.
          this.configurationPending = true;
          this.PendingRequestCount++;

          if (OpenConnection())
          {
            RILCommonDebug.DBG(string.Format("Open connection for network {0} CONNECTED", Info.ID), false);
            bool hadTransaction = this.TryStartListener();
            if (!hadTransaction)
            {
              RILCommonDebug.DBG(string.Format("Open connection for network {0} is quit from main loop because there is no message", Info.ID), false);
            }
          }
          else
          {
            RILCommonDebug.DBG(string.Format("Open connection for network {0} FAIL to create connection", Info.ID), false);

            if (this.PendingRequestCount > 10)
            {
              // HandleNetworkFailure runs only when the status is not already 8. Repeated failures
              // therefore call it once until the status changes, while the counter reset and
              // disconnect still happen each time.
              if (Info.bEnabled && Info.Panels != null && Info.wStatus != 8)
              {
                HandleNetworkFailure();
              }
              Info.wStatus = 8;
              this.PendingRequestCount = 0;
              this.SetNetworkDisconnected();
            }

            // Every failed open calls StopPooling(false), whether or not the retry limit was
            // reached.
            this.StopPooling(false);
          }
        }
      }
      catch (Exception exp)
      {
        Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(exp, true);
      }
    }
    #endregion Network
    #endregion Methods
  }
}
