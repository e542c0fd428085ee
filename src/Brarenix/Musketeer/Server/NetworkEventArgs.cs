using System;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server
{
    /// <summary>
    /// A panel acknowledged a command (AnswerOK, 0x80). The sender is the panel (IPanel).
    /// The other answers derive from it, so a handler of acknowledges can take any answer.
    /// </summary>
    public class AnswerAck80EventArgs : EventArgs
    {
        internal AnswerAck80EventArgs(BaseAcProtocolMessage msg)
        {
            Message = msg;
        }

        /// <summary>
        /// The command that was answered.
        /// </summary>
        internal BaseAcProtocolMessage Message { get; private set; }
    }

    /// <summary>
    /// A panel answered a time request with its clock.
    /// </summary>
    public sealed class AnswerTimeEventArgs : AnswerAck80EventArgs
    {
        internal AnswerTimeEventArgs(BaseAcProtocolMessage msg, DateTime date) : base(msg)
        {
            Date = date;
        }

        public DateTime Date { get; private set; }
    }

    /// <summary>
    /// A panel answered one block of a firmware image.
    /// </summary>
    public sealed class AnswerFirmwareEventArgs : AnswerAck80EventArgs
    {
        internal AnswerFirmwareEventArgs(BaseAcProtocolMessage msg, eFirmwareAck ack) : base(msg)
        {
            Ack = ack;
        }

        public eFirmwareAck Ack { get; private set; }
    }

    /// <summary>
    /// A panel answered a user-status request: the users' counters.
    /// </summary>
    public sealed class AnswerUsersStatusEventArgs : AnswerAck80EventArgs
    {
        internal AnswerUsersStatusEventArgs(BaseAcProtocolMessage msg, UserStatusInfo[] stat, bool savetodb) : base(msg)
        {
            Statuses = stat;
            SaveToDB = savetodb;
        }

        public UserStatusInfo[] Statuses { get; private set; }

        /// <summary>
        /// Whether the statuses are to be stored, as the request asked.
        /// </summary>
        public bool SaveToDB { get; private set; }
    }

    /// <summary>
    /// A panel answered a firmware-version request. Info is a copy of the panel as read.
    /// </summary>
    public sealed class AnswerFirmVerEventArgs : AnswerAck80EventArgs
    {
        internal AnswerFirmVerEventArgs(BaseAcProtocolMessage msg, BasePanelInfo info, bool savecounter, int pnlevntnum, int fullupnum) : base(msg)
        {
            Info = info;
            SaveCounter = savecounter;
            PanelEventNum = pnlevntnum;
            FullUploadNum = fullupnum;
        }

        public BasePanelInfo Info { get; private set; }
        public bool SaveCounter { get; private set; }
        public int PanelEventNum { get; private set; }
        public int FullUploadNum { get; private set; }
    }

    /// <summary>
    /// A poll answer: the panel's status bytes and the event records it reported (null for an
    /// empty or rejected slot), with their event numbers.
    /// </summary>
    public sealed class AnswerEventsEventArgs : EventArgs
    {
        internal AnswerEventsEventArgs(byte[] status, byte[][] evs, int pnlevntnum, byte[][] evsnum, int configurationMode, EventPanelInfo evnt_pnl)
        {
            Status = status;
            Events = evs;
            PanelEventNum = pnlevntnum;
            EventsNum = evsnum;
            ConfigurationMode = configurationMode;
            EventPanel = evnt_pnl;
        }

        public byte[] Status { get; private set; }
        public byte[][] Events { get; private set; }

        /// <summary>
        /// The panel's event number before these events.
        /// </summary>
        public int PanelEventNum { get; private set; }
        public byte[][] EventsNum { get; private set; }

        /// <summary>
        /// -1 when the panel has no configuration mode (AC-215).
        /// </summary>
        public int ConfigurationMode { get; private set; }
        public EventPanelInfo EventPanel { get; private set; }
    }

    /// <summary>
    /// The event number the server keeps for a panel changed (full upload).
    /// </summary>
    public sealed class EventNumChangedEventArgs : EventArgs
    {
        internal EventNumChangedEventArgs(int evntnum, int fullupload)
        {
            EventNum = evntnum;
            FullUpload = fullupload;
        }

        public int EventNum { get; private set; }
        public int FullUpload { get; private set; }
    }

    /// <summary>
    /// A manual operation was received by the panel (true) or timed out (false).
    /// </summary>
    public sealed class ManualOperationStateEventArgs : EventArgs
    {
        internal ManualOperationStateEventArgs(bool received, BaseAcProtocolMessage msg)
        {
            Received = received;
            Message = msg;
        }

        public bool Received { get; private set; }
        internal BaseAcProtocolMessage Message { get; private set; }
    }

    /// <summary>
    /// A panel answered during a search; null PanelInfo means the search has ended.
    /// </summary>
    public sealed class PanelDetectedEventArgs : EventArgs
    {
        internal PanelDetectedEventArgs(BasePanelInfo info)
        {
            PanelInfo = info;
        }

        public BasePanelInfo PanelInfo { get; private set; }
    }

    /// <summary>
    /// A manual search for AC-825 extensions ended.
    /// </summary>
    public sealed class SearchExtensionManualEventArgs : EventArgs
    {
    }

    /// <summary>
    /// A linked message (a chain such as a firmware image or a panel init) ended.
    /// </summary>
    public sealed class LinkedMessageFinishedEventArgs : EventArgs
    {
        internal LinkedMessageFinishedEventArgs(BaseAcProtocolMessage msg, bool success)
        {
            Message = msg;
            Success = success;
        }

        internal BaseAcProtocolMessage Message { get; private set; }
        public bool Success { get; private set; }
    }

    /// <summary>
    /// A network or panel changed state; Info holds the new one.
    /// </summary>
    public sealed class StatusChangedEventArgs : EventArgs
    {
        internal StatusChangedEventArgs(BaseEntityInfo info, byte prev)
        {
            Info = info;
            PrevStatus = prev;
        }

        public BaseEntityInfo Info { get; private set; }
        public byte PrevStatus { get; private set; }
    }

    /// <summary>
    /// A command got no answer after all its tries.
    /// </summary>
    public sealed class TimeOutNowEventArgs : EventArgs
    {
        internal TimeOutNowEventArgs(BaseAcProtocolMessage msg)
        {
            Message = msg;
        }

        /// <summary>
        /// A message of another protocol (HlxNetwork); Message is null unless it is an AC one.
        /// </summary>
        internal TimeOutNowEventArgs(BaseProtocolMessage msg)
        {
            Message = msg as BaseAcProtocolMessage;
            SentMessage = msg;
        }

        internal BaseAcProtocolMessage Message { get; private set; }

        /// <summary>
        /// The message of any protocol, when the other constructor was used.
        /// </summary>
        internal BaseProtocolMessage SentMessage { get; private set; }
    }

    /// <summary>
    /// What opening a network's connection gave.
    /// </summary>
    public enum TransportResponse
    {
        Ok,
        Timeout,
        // The AC-825 network's names: connected, and a failure other than a time-out.
        Connected = Ok,
        ErrorOther
    }

    public sealed class TransportStateEventArgs : EventArgs
    {
        internal TransportStateEventArgs(TransportResponse resp)
        {
            Response = resp;
        }

        public TransportResponse Response { get; private set; }
    }

    /// <summary>
    /// A panel failed (Failed true) after repeated time-outs; Messages are the ids of its queued
    /// messages.
    /// </summary>
    public sealed class PanelFailedEventArgs : EventArgs
    {
        internal PanelFailedEventArgs(int[] messages, bool failed)
        {
            Messages = messages;
            Failed = failed;
        }

        public int[] Messages { get; private set; }
        public bool Failed { get; private set; }
    }

    /// <summary>
    /// A panel answered a challenge with its password.
    /// </summary>
    public sealed class PanelPasswordEventArgs : AnswerAck80EventArgs
    {
        internal PanelPasswordEventArgs(BaseAcProtocolMessage msg, string password) : base(msg)
        {
            Password = password;
        }

        public string Password { get; private set; }
    }
}
