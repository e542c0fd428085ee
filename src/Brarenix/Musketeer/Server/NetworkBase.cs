/*
 * Provides the shared base for a network link that a background polling thread drives: derived
 * classes supply the connection, the sending and the parsing, while this base manages the entity
 * info, events, message queues and timer signalling. Producers put messages into a buffer under
 * objBufferLock, and MoveFromBufferToQueue merges them into lstMessages in ascending priority.
 * Ticks from a shared network timer release the polling thread through arePooling, and
 * ContinuePooling records a pass or fail result and releases a thread waiting on areAnswer.
 * Incoming bytes arrive through OnDataRead and are handed to Received together with bufIn. Most
 * entry points catch exceptions and log them through RILCommonDebug instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using ConfigCache;
using Resources;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Server
{
    /// <summary>
    /// Generic over the message, info and buffer types; the new() constraint on TByteBuffer is what
    /// lets bufIn be created in its field initializer.
    /// </summary>
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global")]
    public abstract class NetworkBase<MessageType, InfoType, TByteBuffer> :
        NetworkBase, INetworkBase
        where MessageType : BaseProtocolMessage
        where InfoType : BaseEntityInfo
        where TByteBuffer : ByteBuffer, new()
    {
        #region Consts

        protected const int REQUEST_TIMEOUT = 9000;
        protected const int MAX_TRY_CONNECT = 10;
        protected const int MODEM_WAIT = 2000;
        protected const int MODEM_TIMEOUT = 5000;
        protected const int LONG_MODEM_TIMEOUT = 40000;

        private const string UnknownNetworkName = "Unknown network";
        private const int DefaultWaitMs = 15000;

        #endregion

        #region Class members

        /// <summary>
        /// Fifteen-minute interval, built as hours, minutes, seconds.
        /// </summary>
        protected static readonly TimeSpan UPDATE_TIME_PERIOD = new TimeSpan(0, 15, 0);

        /// <summary>
        /// Set by OnTick to wake the polling thread; as an AutoResetEvent, several Sets before one
        /// wait release only one pass.
        /// </summary>
        protected readonly AutoResetEvent arePooling = new AutoResetEvent(false);

        /// <summary>
        /// Set by ContinuePooling once an answer has been judged, after bPassed is stored.
        /// </summary>
        protected readonly AutoResetEvent areAnswer = new AutoResetEvent(false);

        /// <summary>
        /// The ordered work queue, kept sorted by ascending Priority when MoveFromBufferToQueue
        /// merges into it.
        /// </summary>
        protected readonly List<MessageType> lstMessages = new List<MessageType>();

        /// <summary>
        /// Staging list that AddMessageToBuffer and AddMessagesToBuffer fill under objBufferLock
        /// until the next merge.
        /// </summary>
        protected readonly List<MessageType> lstBufferMessages = new List<MessageType>();

        protected Thread trdPooling;

        protected BaseConnection conConnection;

        protected MessageType msgLastCommand;

        protected InfoType itInfo;

        protected DateTime dLastTimeUpdate = DateTime.MinValue;

        protected byte bytMsgNum;

        protected bool bPassed;

        protected bool bLogHeaderErrors;

        private bool pingLoggingEnabled;

        protected bool bLogAllMessages;

        protected bool bReceiveFault;

        private bool pendingPoolLog = true;

        protected bool bFastDownload;

        /// <summary>
        /// Shared receive buffer passed to Received for every incoming chunk, so partial data can
        /// carry over between reads.
        /// </summary>
        protected TByteBuffer bufIn = new TByteBuffer();

        protected string strNetworkName;

        protected readonly object objQueueLock = new object();

        protected readonly object objBufferLock = new object();

        protected readonly object objPoolingLock = new object();

        protected readonly object objMessageLock = new object();

        internal readonly object GeneralLock = new object();

        #endregion

        #region Methods

        public abstract void StartPooling();

        /// <summary>
        /// Adds the message to the processing list
        /// </summary>
        /// <param name="msg">message to add</param>
        /// <returns>true if added successfully, false otherwise</returns>
        public abstract bool AddMessage(MessageType msg);

        /// <summary>
        /// Adds the messages to the processing list atomically
        /// </summary>
        public abstract MessageType[] AddMessages(MessageType[] msg);

        public abstract void LogPing();
        public abstract void UpdateTimeDate();

        protected abstract void Pooling();

        #region Network communication

        protected abstract bool OpenConnection();

        protected abstract void CloseConnection();

        #endregion

        #region Protocol

        protected abstract void Received(byte[] data, TByteBuffer buff);

        protected abstract bool SendMessage(MessageType msg);

        /// <summary>
        /// Only handles the actual sending part
        /// </summary>
        protected abstract void Send(byte[] bytOut);

        #endregion

        #endregion

        #region Properties

        public InfoType Info
        {
            get => itInfo;
            // Swaps the info object and moves the enabled and status handlers from the old object
            // to the new one, so events from a replaced object no longer reach this network.
            set
            {
                // When CryptoHelper.IsEnabled(904) is true, the assignment is ignored and the old
                // info stays.
                if (CryptoHelper.IsEnabled(904)) { return; }

                try
                {
                    InfoType oldInfo = itInfo;

                    if (itInfo != null)
                    {
                        itInfo.EnabledChanged -= OnEnabledChanged;
                        itInfo.StatusChanged -= OnStatusChanged;
                    }

                    itInfo = value;

                    itInfo.EnabledChanged += OnEnabledChanged;
                    itInfo.StatusChanged += OnStatusChanged;

                    // Events are raised by hand only on the first assignment's successors, since a
                    // fresh object's own events do not fire for values it already holds.
                    if (oldInfo != null)
                    {
                        // Notify subscribers about changes in the info (there is no event for ALL of the changes !), but only on enabled/status
                        // because else, there will be continuous events raising

                        if (oldInfo.wStatus != Info.wStatus)
                        {
                            OnStatusChanged(Info, new EntityStatusChangedEventArgs(oldInfo.wStatus));
                        }

                        if (oldInfo.bEnabled != Info.bEnabled)
                        { // update the enabled AND throw the event !
                            // Writing Enabled again takes objPoolingLock, so the new flag is
                            // published under the same lock the polling side uses.
                            Enabled = Info.bEnabled;
                            OnEnabledChanged(Info, new EventArgs());
                        }

                        // Lets derived classes compare the old and new info after the events have
                        // been raised.
                        OnChangingInfo(oldInfo);
                    }
                }
                catch (Exception ex) { RILCommonDebug.ErrorLog(ex, true); }
            }
        }

        public bool Connected
        {
            get
            {
                try
                {
                    // Any exception from the connection's Connected getter is logged and reported
                    // as not connected.
                    return conConnection != null && conConnection.Connected;
                }
                catch (Exception ex) { RILCommonDebug.ErrorLog(ex, true); }
                return false;
            }
        }

        public bool Enabled
        {
            get => Info.bEnabled;
            set
            {
                lock (objPoolingLock)
                {
                    Info.bEnabled = value;
                }
            }
        }

        /// <summary>
        /// Counts both queued and still-buffered messages, so a message is counted from the moment
        /// it is added until it leaves the queue.
        /// </summary>
        public int MessageCount => lstMessages.Count + lstBufferMessages.Count;

        #endregion

        #region Events

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private EventHandler<StatusChangedEventArgs> _statusChanged;
        /// <summary>
        /// A custom implementation of an event with synchronized listeners addition/removal
        /// </summary>
        private event EventHandler<StatusChangedEventArgs> statusChanged
        {
            // Lock-free add: reads the current delegate, combines it with the new handler, and
            // keeps the result only if no other thread changed the field in between; otherwise it
            // retries with the fresh value.
            add
            {
                EventHandler<StatusChangedEventArgs> handler = _statusChanged;
                EventHandler<StatusChangedEventArgs> newValue;
                do
                {
                    newValue = handler;
                    EventHandler<StatusChangedEventArgs> d = (EventHandler<StatusChangedEventArgs>)Delegate.Combine(newValue, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref _statusChanged, d, newValue);
                } while (handler != newValue);
            }
            // Same compare-and-retry loop as add, using Delegate.Remove instead of Combine.
            remove
            {
                EventHandler<StatusChangedEventArgs> handler = _statusChanged;
                EventHandler<StatusChangedEventArgs> newValue;
                do
                {
                    newValue = handler;
                    EventHandler<StatusChangedEventArgs> d = (EventHandler<StatusChangedEventArgs>)Delegate.Remove(newValue, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref _statusChanged, d, newValue);
                } while (handler != newValue);
            }
        }

        public event EventHandler<StatusChangedEventArgs> StatusChanged
        {
            // Removing before adding means a handler subscribed twice is still called only once
            // per raise.
            add
            {
                statusChanged -= value;
                statusChanged += value;
            }
            remove
            {
                statusChanged -= value;
            }
        }

        #endregion

        #region Utilities

        /// <summary>
        /// bPassed is written before the event is set so the woken thread reads the result of this
        /// answer.
        /// </summary>
        protected void ContinuePooling(bool passed)
        {
            try
            {
                bPassed = passed;
                areAnswer.Set();
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex, true); }
        }

        protected void StartTimerLoop()
        {
            try
            {
                NetworkTimerTick += OnTick;
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex, true); }
        }

        protected void StopTimerLoop()
        {
            try
            {
                RILCommonDebug.DBG("Removing timer for " + Info.tDesc);
                NetworkTimerTick -= OnTick;
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex, true); }
        }

        /// <summary>
        /// Builds the thread but does not start it; the UI culture is made from the current
        /// language value cast to an int culture identifier.
        /// </summary>
        protected void CreatePoolingThread()
        {
            try
            {
                trdPooling = new Thread(Pooling)
                {
                    Name = strNetworkName,
                    CurrentUICulture = new CultureInfo((int)ServerDatabase.Instance.CurLanguage)
                };
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex, true); }
        }

        #endregion

        #region Overridables

        protected virtual void SetReceiveFault(bool value, TByteBuffer buff)
        {
            bReceiveFault = value;
        }

        protected virtual void OnChangingInfo(InfoType oldinfo) { }

        protected virtual void OnEnabledChanged(object sender, EventArgs args)
        {
            RILCommonDebug.DBG("ID " + Info.ID + " - " + Enabled);
        }

        protected virtual void OnStatusChanged(object sender, EntityStatusChangedEventArgs args)
        {
            RILCommonDebug.DBG("Device " + Info.ID + " - " + (eNetworkStatus)Info.wStatus);
        }

        #endregion

        #region Event handlers

        protected void OnTick(object sender, NetworkTimerEventArgs args)
        {
            // When CryptoHelper.IsEnabled(908) is true, the tick does nothing.
            if (CryptoHelper.IsEnabled(908)) { return; }

            try
            {
                /* Interval tests
                 * This is to reduce the count of iterations for all networks when we aren't searching for lines, only in timeout intervals
                 */

                if (args.Even || bFastDownload)
                {
                    // Logs the first wake-up only once for the lifetime of this instance.
                    if (pendingPoolLog)
                    {
                        pendingPoolLog = false;
                        RILCommonDebug.DBG(@"Pooling thread has started working");
                    }

                    arePooling.Set();
                }
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex, true); }
        }

        protected void OnDataRead(object sender, DataReadEventArgs args)
        {
            if (CryptoHelper.IsEnabled(912)) { return; }
            if (bufIn == null) { return; }

            try
            {
                // A thread's name can be set only once, so the name is copied from the buffer only
                // when the reading thread has none.
                if (string.IsNullOrEmpty(Thread.CurrentThread.Name))
                {
                    Thread.CurrentThread.Name = bufIn.Name;
                }
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex, true); }

            // Called outside the try block, so exceptions from Received reach the caller of this
            // handler.
            Received(args.Data, bufIn);
        }

        #endregion

        #region Logging

        protected void LogPing(string ip)
        {
            if (CryptoHelper.IsEnabled(916)) { return; }

            try
            {
                // Sends four synchronous pings in a row and joins the results with slashes, each
                // being the round-trip milliseconds or the failure status, for example
                // 12/15/TimedOut/14.
                if (pingLoggingEnabled)
                {
                    Ping ping = new Ping();
                    StringBuilder outStr = new StringBuilder();
                    for (int ii = 0; ii < 4; ++ii)
                    {
                        if (ii != 0)
                        {
                            outStr.Append("/");
                        }
                        PingReply reply = ping.Send(ip);
                        outStr.Append(reply.Status == IPStatus.Success ? reply.RoundtripTime.ToString(CultureInfo.InvariantCulture) : reply.Status.ToString());
                    }

                    RILCommonDebug.DBG("Ping to (" + ip + ") average time is: [" + outStr + "]");
                    RILCommonDebug.DBG("Ping to (" + ip + ") average time is: [" + outStr + "]");
                }
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex, true); }
        }

        #endregion

        /// <summary>
        /// Adds the bytes from startIdx through endIdx inclusive and keeps the low eight bits; for
        /// example 0x80 plus 0x90 gives 0x110, so the checksum is 0x10.
        /// </summary>
        private static byte CalcCheckSum(IList<byte> b, int startIdx, int endIdx)
        {
            uint sum = 0;
            for (int i = startIdx; i <= endIdx; ++i)
            {
                sum += b[i];
            }
            return (byte)(sum & 0xFF);
        }

        /// <summary>
        /// The expected checksum byte sits right after endByte; an index past the array throws and
        /// is reported as a failed check.
        /// </summary>
        protected virtual bool VerifyChecksum(byte[] pdu, int startByte, int endByte)
        {
            try
            {
                return pdu[endByte + 1] == CalcCheckSum(pdu, startByte, endByte);
            }
            catch
            {
                return false;
            }
        }

        protected void RaiseStatusChanged(byte prev)
        {
            try
            {
                // Raises through the backing field, so handlers attached through StatusChanged are
                // called with the current Info and the previous status byte.
                _statusChanged?.Invoke(this, new StatusChangedEventArgs(Info, prev));
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex, true); }
        }

        protected void AddMessageToBuffer(MessageType msg)
        {
            lock (objBufferLock)
            {
                lstBufferMessages.Add(msg);
            }
        }

        protected void AddMessagesToBuffer(MessageType[] msg)
        {
            lock (objBufferLock)
            {
                lstBufferMessages.AddRange(msg);
            }
        }

        protected void MoveFromBufferToQueue()
        {
            // When CryptoHelper.IsEnabled(920) is true, buffered messages stay in the buffer.
            if (CryptoHelper.IsEnabled(920)) { return; }

            lock (objBufferLock)
            {
                if (lstBufferMessages.Count > 0)
                {
                    // OrderBy is stable, so buffered messages with the same priority keep the
                    // order in which they were added.
                    IOrderedEnumerable<MessageType> messages = lstBufferMessages.OrderBy((msg => msg.Priority));
                    // index is not reset between messages: since they arrive in ascending
                    // priority, each insertion point is at or after the previous one, so the queue
                    // is walked only once.
                    int index = 0;
                    foreach (MessageType message in messages)
                    {
                        // Skips entries whose priority is lower or equal, so a new message goes
                        // behind queued ones of the same priority. Example: queue 1,3,5 and buffer
                        // 4,2 give 2 inserted at index 1, then 4 at index 3, producing 1,2,3,4,5.
                        while (index < lstMessages.Count && lstMessages[index].Priority <= message.Priority)
                        {
                            index++;
                        }
                        if (index < lstMessages.Count)
                        {
                            lstMessages.Insert(index, message);
                        }
                        else
                        {
                            lstMessages.Add(message);
                        }
                    }
                    // Cleared inside the same lock, so a message added during the merge waits for
                    // the next merge instead of being lost.
                    lstBufferMessages.Clear();
                }
            }
        }

        #region INetworkBase implementation

        public virtual void StopNetwork()
        {
            // Detaches the handlers that the Info setter attached.
            Info.EnabledChanged -= OnEnabledChanged;
            Info.StatusChanged -= OnStatusChanged;
        }

        public virtual void StopPooling(bool sync)
        {
        }
        #endregion

        public virtual void ReadIniSettings()
        {
            // Each flag is on only when the MASTER setting is exactly "1"; any other value or a
            // missing setting leaves it off.
            bLogHeaderErrors = SettingsStore.GetValueOrDefault(@"SaveNetworkMessages", @"MASTER") == @"1";
            pingLoggingEnabled = SettingsStore.GetValueOrDefault(@"LogPingTime", @"MASTER") == @"1";
            bLogAllMessages = SettingsStore.GetValueOrDefault(@"SaveAllMessages", @"MASTER") == @"1";
            // A static setting, so it applies to every ByteBuffer, not just this network's buffer.
            ByteBuffer.LogHeaderErrors = bLogHeaderErrors;
        }

        public void ChangeLanguage(LanguageChangedEventArgs args)
        {
            // Nothing changes before CreatePoolingThread has run; later, both cultures of the
            // polling thread follow the new language.
            if (trdPooling != null)
            {
                trdPooling.CurrentCulture = args.CurrentCulture;
                trdPooling.CurrentUICulture = args.CurrentUICulture;
            }
        }
    }
}
