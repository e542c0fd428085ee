/*
 * Builds the access-control frame for one panel command. The command, panel id, kind and flags are
 * kept here and passed to the base class's CreateMessage together with the protocol version.
 * Setting Command also looks up a new Priority from the MessagesPriority strategy, which the
 * constructor sets to the legacy one, and writes a debug trace. Equality and hashing use message
 * id, network id, command and Data. ToString rebuilds the frame with the version last given to
 * GetMessage.
 */
using System;
using System.Linq;
using Brarenix.Musketeer.Server.Messages.Common;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;


namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    public abstract class BaseAcProtocolMessage : BaseProtocolMessage
    {
        /// <summary>
        /// One array of 22 bytes, each 0xFF, shared by all subclasses.
        /// </summary>
        protected static readonly byte[] FF = new[]
                                                  {
                                                      (byte)0xFF, (byte)0xFF, (byte)0xFF, (byte)0xFF, (byte)0xFF,
                                                      (byte)0xFF, (byte)0xFF, (byte)0xFF, (byte)0xFF, (byte)0xFF,
                                                      (byte)0xFF, (byte)0xFF, (byte)0xFF, (byte)0xFF, (byte)0xFF,
                                                      (byte)0xFF, (byte)0xFF, (byte)0xFF, (byte)0xFF, (byte)0xFF,
                                                      (byte)0xFF, (byte)0xFF
                                                  };

        AC215Commands command;

        int panelId;
        internal int GetPanelId() { return panelId; }
        private void SetPanelId(int value) { panelId = value; }

        /// <summary>
        /// Hardware id of the addressed panel, as the networks read it.
        /// </summary>
        public int PanelId { get { return GetPanelId(); } }

        public AC215Commands Command
        {
            get
            {
                return command;
            }
            // Subclasses set the command here, so Priority always follows the command;
            // MessagesPriority must already exist or the setter throws.
            protected set
            {
                {
                    command = value;
                    Priority = MessagesPriority.PriotityByCommand(value);
                    // The format indices differ from the argument order: {0} is the strategy type,
                    // {1} network, {2} panel, {3} command and {4} priority.
                    RILCommonDebug.DBG(string.Format("{0} | PanelId: {2} networkId: {1}  | Priority: {4} command: {3}: ", MessagesPriority.GetType().ToString(), NetworkId, GetPanelId(), this.command.ToString(), this.Priority));
                }
            }
        }

        public AC215Commands ExpectedResponse { get; protected set; }
        public AC215Commands AlternativeExpectedResponse { get; protected set; }

        /// <summary>
        /// PanelType reads and writes this same field through casts, so both views stay in step.
        /// </summary>
        ChannelMode kind;
        internal ChannelMode GetKind() { return kind; }
        internal void SetKind(ChannelMode value) { kind = value; }

        /// <summary>
        /// The panel's door type, sent as the destination system byte (the kind); the reply
        /// carries it back as its source system byte.
        /// </summary>
        internal PanelType PanelType { get { return (PanelType)GetKind(); } set { SetKind((ChannelMode)value); } }

        AcTypeCode flags;
        internal AcTypeCode GetFlags() { return flags; }
        internal void SetFlags(AcTypeCode value) { flags = value; }

        public virtual BaseEntityInfo[] Infos { get; protected set; }

        public string tPROTOCOL_TRACING { get; set; }
        public bool NoPing { get; set; }
        protected MessagesPriorityBase MessagesPriority { get; set; }

        /// <summary>
        /// Full control of the user of the message class to set panelId and networkId
        /// </summary>
        /// <param name="id">id of the message(MessageId)</param>
        /// <param name="netid">the id of the network</param>
        /// <param name="pnlid">panelId</param>
        protected BaseAcProtocolMessage(int id, int netid, int pnlid)
            : base(id, netid)
        {
            // This assigns the field rather than Command, because the setter reads
            // MessagesPriority, which is only created on the next line.
            command = 0;
            MessagesPriority = new MessagesPriorityACLegacy();
            SetPanelId(pnlid);
            SetKind(ChannelMode.Undefined);
            SetFlags(AcTypeCode.Undefined);
            AlternativeExpectedResponse = 0;
            // CRC is on by default; subclasses such as the firmware acknowledgement turn it off.
            this.IsCRC = true;
            tPROTOCOL_TRACING = string.Empty;
            NoPing = false;
        }

        public override byte[] GetMessage(byte ver)
        {
            // Stored so that ToString can rebuild the same frame later.
            bytVersion = ver;

            // The int panel id is cut to its low byte, so id 300 is sent as 44; kind and flags are
            // each cast to one byte.
            return this.CreateMessage((byte)this.GetKind(), (byte)GetPanelId(), 1, 1, ver, (byte)this.Command, (byte)this.GetFlags());
        }

        public override bool Equals(object obj)
        {
            if (obj is BaseAcProtocolMessage)
            {
                BaseAcProtocolMessage ap = (BaseAcProtocolMessage)obj;
                // Data is compared with object.Equals, so two null Data values match; otherwise
                // Data's own Equals decides.
                if (this.MessageId == ap.MessageId &&
                    this.NetworkId == ap.NetworkId &&
                    this.Command == ap.Command &&
                    object.Equals(this.Data, ap.Data))
                {
                    return true;
                }
            }
            return false;
        }

        public override int GetHashCode()
        {
            // XOR of the same four parts that Equals checks, with null Data counting as 1, so
            // equal messages hash alike.
            return MessageId ^ NetworkId ^ (int)Command ^ (Data == null ? 1 : Data.GetHashCode());
        }

        public override string ToString()
        {
            byte[] str = this.GetMessage(this.bytVersion);
            // Each byte prints as unpadded hex followed by a dash, so bytes 0x0A and 0x15 give
            // "A-15-" after the command name.
            return this.Command + "-" + str.Aggregate("", (current, b) => current + b.ToString("X") + "-");
        }

        protected static byte ConvertToBCD(char b1, char b2)
        {
            // Each char is parsed as one hex digit, so '4','2' gives 0x42 and 'A','F' gives 0xAF;
            // a non-hex char makes byte.Parse throw.
            var bcd = (byte)((byte.Parse(b1.ToString(System.Globalization.CultureInfo.InvariantCulture), System.Globalization.NumberStyles.HexNumber) << 4) + byte.Parse(b2.ToString(System.Globalization.CultureInfo.InvariantCulture), System.Globalization.NumberStyles.HexNumber));

            return bcd;
        }
    }
}
