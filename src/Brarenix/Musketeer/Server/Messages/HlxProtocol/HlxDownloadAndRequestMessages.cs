/*
 * Builds the outgoing HLX command messages for a panel. The download classes put the two AuthCode
 * bytes first, pack a settings block into Data, and all expect reply 130. Request messages send
 * the AuthCode alone, the AuthCode with one selector byte, or (the keep-alive) nothing, and they
 * name the reply they wait for. Composite classes derived from ILinkedMessage queue child messages
 * in send order; the caller takes them one at a time with DequeueNext, and CheckResponse is
 * answered by the child taken last. Every class runs LicenseManager.Validate in its static
 * constructor.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using InstallerBundles;
using CommunicationBundles;
using AutomationBundles;
using NoOpSupport;
using Brarenix.Musketeer.Server.Messages.HlxProtocol;
using Brarenix.Musketeer.Shared.ACEntities;
using SpareBundles;
using EmptyBundles;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    /// <summary>
    /// Sends the global communication settings as seven bytes, expecting reply 130 like every
    /// download message in this file.
    /// </summary>
    [LicenseProvider(typeof(Licensing3.LicenseKeyProvider))]
    public sealed class GlobalCommunicationSettingsDownloadMessage : BaseHlxMessage
    {
        /// <summary>
        /// info is read field by field with no null check, so a null info throws
        /// NullReferenceException after Data is allocated. AuthCode must hold at least two bytes.
        /// </summary>
        public GlobalCommunicationSettingsDownloadMessage(int netid, byte[] authcode, AbstractHlxCommunicationInfo info) : base(netid, authcode)
        {
            NoOpTracer.Touch();
            Command = (eHlxCommands)67;
            ExpectedResponse = (eHlxCommands)130;
            // Two AuthCode bytes, then one byte each: dial attempts, rings to answer, test report
            // period, 1 for pulse dialling or 0 for tone, and the reporting protocol. After the
            // AuthCode this is the global communication settings block the panel uploads.
            Data = new byte[7];
            Data[0] = AuthCode[0];
            Data[1] = AuthCode[1];
            Data[2] = info.wDialAttempts;
            Data[3] = info.wRingsToAnswer;
            Data[4] = info.wTestReportPeriod;
            Data[5] = ( byte )( info.bPulseDialing ? 1 : 0 );
            Data[6] = info.wReportingProtocol;
        }

        /// <summary>
        /// Runs once, before the first use of the type. If LicenseManager.Validate throws, the type
        /// fails to initialise and every later use throws TypeInitializationException.
        /// </summary>
        static GlobalCommunicationSettingsDownloadMessage()
        {
            LicenseManager.Validate(typeof(GlobalCommunicationSettingsDownloadMessage));
        }
    }
}

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    /// <summary>
    /// Sends the GPRS settings block. After its few fixed fields, most of the 57 bytes come from
    /// the three text fields.
    /// </summary>
    [LicenseProvider(typeof(Licensing3.LicenseKeyProvider))]
    public sealed class GPRSSettingsDownloadMessage : BaseHlxMessage
    {
        public GPRSSettingsDownloadMessage(int netid, byte[] authcode, HlxGPRSSettingsInfo info) : base(netid, authcode)
        {
            NoOpTracer.Touch();
            Command = (eHlxCommands)59;
            ExpectedResponse = (eHlxCommands)130;
            // Two AuthCode bytes, 1 or 0 for enabled, the four server address bytes, the server port
            // as big-endian 16 bits, then the APN, user and password in 16 bytes each (57 bytes in
            // all). After the AuthCode this is the GPRS settings block the panel uploads.
            Data = new byte[57];
            Data[0] = AuthCode[0];
            Data[1] = AuthCode[1];
            Data[2] = ( byte )( info.bEnabled ? 1 : 0 );
            // Copies at most four address bytes and stops early when wServerIp is null or shorter;
            // any byte it does not reach stays zero from the new array. For example, a two-byte
            // wServerIp fills Data[3] and Data[4] and leaves Data[5] and Data[6] at 0, and a
            // six-byte one sends only its first four.
            for ( int i = 0; i < 4 && info.wServerIp != null && i < info.wServerIp.Length; i++ )
            {
                Data[3 + i] = info.wServerIp[i];
            }
            // Only the low 16 bits of iServerPort are sent. For example, port 8080 is 0x1F90, so
            // Data[7] is 0x1F and Data[8] is 0x90.
            Data[7] = ( byte )( ( info.iServerPort >> 8 ) & 0xFF );
            Data[8] = ( byte )( info.iServerPort & 0xFF );
            // A null string is sent as an empty one. The copies start 16 bytes apart, at 9, 25 and
            // 41, and the last ends exactly at byte 57, so the layout relies on Convert2ByteArray
            // returning at most 16 bytes. A longer final result makes Array.CopyTo throw
            // ArgumentException.
            Convert2ByteArray( info.tAPN ?? string.Empty ).CopyTo( Data, 9 );
            Convert2ByteArray( info.tUser ?? string.Empty ).CopyTo( Data, 25 );
            Convert2ByteArray( info.tPassword ?? string.Empty ).CopyTo( Data, 41 );
        }

        static GPRSSettingsDownloadMessage()
        {
            LicenseManager.Validate(typeof(GPRSSettingsDownloadMessage));
        }
    }
}

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    /// <summary>
    /// Sends the four-byte installer code block.
    /// </summary>
    [LicenseProvider(typeof(Licensing3.LicenseKeyProvider))]
    public sealed class InstallerCodeDownloadMessage : BaseHlxMessage
    {
        public InstallerCodeDownloadMessage(int netid, byte[] authcode, AbstractHlxPanelInfo pnl) : base(netid, authcode)
        {
            NoOpTracer.Touch();
            Command = (eHlxCommands)73;
            ExpectedResponse = (eHlxCommands)130;
            // Two AuthCode bytes, then the two installer code bytes, which is the installer code
            // block the panel uploads. The acknowledge of this command is what makes the new code
            // the stored one.
            Data = new byte[4];
            Data[0] = AuthCode[0];
            Data[1] = AuthCode[1];
            // InstallerCode must hold at least two bytes; only its first two are sent, in array
            // order.
            Data[2] = pnl.InstallerCode[0];
            Data[3] = pnl.InstallerCode[1];
        }

        static InstallerCodeDownloadMessage()
        {
            LicenseManager.Validate(typeof(InstallerCodeDownloadMessage));
        }
    }
}

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    /// <summary>
    /// Sends every message text in one block whose size follows HlxMessageInfo.MESSAGES, so
    /// changing that constant changes the payload length.
    /// </summary>
    [LicenseProvider(typeof(Licensing3.LicenseKeyProvider))]
    public sealed class MessagesConfigurationDownloadMessage : BaseHlxMessage
    {
        public MessagesConfigurationDownloadMessage(int netid, byte[] authcode, HlxMessageInfo info) : base(netid, authcode)
        {
            NoOpTracer.Touch();
            Command = (eHlxCommands)75;
            ExpectedResponse = (eHlxCommands)130;
            // Two AuthCode bytes, then each text in 16 bytes, in order (130 bytes in all). A missing
            // text is sent as 16 zero bytes. After the AuthCode this is the messages configuration
            // block the panel uploads.
            Data = new byte[2 + ( HlxMessageInfo.MESSAGES * 16 )];
            Data[0] = AuthCode[0];
            Data[1] = AuthCode[1];
            // The loop stops at whichever is smaller, MESSAGES or the length of tMessages, so
            // texts beyond MESSAGES are dropped. A null tMessages throws NullReferenceException.
            for ( int i = 0; i < HlxMessageInfo.MESSAGES && i < info.tMessages.Length; i++ )
            {
                // Text i starts at 2 + i * 16; for example, the fourth text (i = 3) occupies
                // Data[50] through Data[65].
                Convert2ByteArray( info.tMessages[i] ?? string.Empty ).CopyTo( Data, 2 + ( i * 16 ) );
            }
        }

        static MessagesConfigurationDownloadMessage()
        {
            LicenseManager.Validate(typeof(MessagesConfigurationDownloadMessage));
        }
    }
}

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    /// <summary>
    /// Sends the writable part of the panel information: the two format bytes and four owner text
    /// fields.
    /// </summary>
    [LicenseProvider(typeof(Licensing3.LicenseKeyProvider))]
    public sealed class PanelInformationDownloadMessage : BaseHlxMessage
    {
        public PanelInformationDownloadMessage(int netid, byte[] authcode, AbstractHlxPanelInfo pnl) : base(netid, authcode)
        {
            NoOpTracer.Touch();
            Command = (eHlxCommands)72;
            ExpectedResponse = (eHlxCommands)130;
            // Two AuthCode bytes, the date format, the time format, then the owner's name, phone,
            // mobile and address in 16 bytes each (68 bytes in all). The panel's firmware, type and
            // database version are read-only and are not sent.
            Data = new byte[68];
            Data[0] = AuthCode[0];
            Data[1] = AuthCode[1];
            // The enum values are cast to byte, so only their low eight bits are sent.
            Data[2] = ( byte )pnl.eDateFormat;
            Data[3] = ( byte )pnl.eTimeFormat;
            // The text fields start at 4, 20, 36 and 52, and the last one ends at byte 68, the end
            // of the array. A null field is sent as an empty string.
            Convert2ByteArray( pnl.tOwnerName ?? string.Empty ).CopyTo( Data, 4 );
            Convert2ByteArray( pnl.tOwnerPhone ?? string.Empty ).CopyTo( Data, 20 );
            Convert2ByteArray( pnl.tOwnerMobile ?? string.Empty ).CopyTo( Data, 36 );
            Convert2ByteArray( pnl.tOwnerAddress ?? string.Empty ).CopyTo( Data, 52 );
        }

        static PanelInformationDownloadMessage()
        {
            LicenseManager.Validate(typeof(PanelInformationDownloadMessage));
        }
    }
}

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    /// <summary>
    /// Sends the security configuration as five one-byte values after the AuthCode.
    /// </summary>
    [LicenseProvider(typeof(Licensing3.LicenseKeyProvider))]
    public sealed class SecurityInfoDownloadMessage : BaseHlxMessage
    {
        public SecurityInfoDownloadMessage(int netid, byte[] authcode, HlxSecurityInfo info) : base(netid, authcode)
        {
            NoOpTracer.Touch();
            Command = (eHlxCommands)65;
            ExpectedResponse = (eHlxCommands)130;
            // Two AuthCode bytes, then one byte each: entry delay, exit delay, siren time,
            // supervision time, and 1 or 0 for reporting critical failures. After the AuthCode this
            // is the security configuration block the panel uploads.
            Data = new byte[7];
            Data[0] = AuthCode[0];
            Data[1] = AuthCode[1];
            // The delay and time fields are already bytes, so they go out unchanged, with no
            // scaling or range check here.
            Data[2] = info.wEntryDelay;
            Data[3] = info.wExitDelay;
            Data[4] = info.wSirenTime;
            Data[5] = info.wSupervisionTime;
            Data[6] = ( byte )( info.bCriticalFail ? 1 : 0 );
        }

        static SecurityInfoDownloadMessage()
        {
            LicenseManager.Validate(typeof(SecurityInfoDownloadMessage));
        }
    }
}

namespace PlainMessages
{
    [LicenseProvider(typeof(Licensing3.LicenseKeyProvider))]
    internal sealed class PlainHlxMessage : Brarenix.Musketeer.Server.Messages.HlxProtocol.BaseHlxMessage
    {
        /// <summary>
        /// Adds nothing to BaseHlxMessage: no command is set and the payload is empty.
        /// </summary>
        internal PlainHlxMessage( int netid, byte[] authcode ) : base( netid, authcode )
        {
            NoOpTracer.Touch();
            // An empty array rather than null, so code reading Data.Length sees 0 instead of
            // failing.
            Data = new byte[0];
        }

        static PlainHlxMessage()
        {
            LicenseManager.Validate(typeof(PlainHlxMessage));
        }
    }
}

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    [LicenseProvider(typeof(Licensing3.LicenseKeyProvider))]
    public sealed class StartFirmwareUpgradeMessage : BaseHlxMessage
    {
        /// <summary>
        /// blocklen goes out as given; lastblock and crc are each split into two bytes, high byte
        /// first.
        /// </summary>
        public StartFirmwareUpgradeMessage(int netid, byte[] authcode, byte blocklen, int lastblock, ushort crc) : base(netid, authcode)
        {
            NoOpTracer.Touch();
            Command = (eHlxCommands)27;
            ExpectedResponse = (eHlxCommands)130;
            // Same layout as the start of a file download, with the CRC of the whole image in
            // place of the file number: two AuthCode bytes, the block length, the last block number
            // as big-endian 16 bits, then the CRC as big-endian 16 bits. The panel erases its flash
            // before it answers, so the network waits longer for this reply.
            Data = new byte[7];
            Data[0] = AuthCode[0];
            Data[1] = AuthCode[1];
            Data[2] = blocklen;
            // Only the low 16 bits of lastblock are sent. For example, lastblock 300 is 0x012C,
            // giving Data[3] = 0x01 and Data[4] = 0x2C; the byte casts drop any bits above these.
            Data[3] = ( byte )( lastblock >> 8 );
            Data[4] = ( byte )( lastblock & 0xFF );
            // The CRC is split the same way, so 0xABCD gives Data[5] = 0xAB and Data[6] = 0xCD.
            Data[5] = ( byte )( crc >> 8 );
            Data[6] = ( byte )( crc & 0xFF );
        }

        static StartFirmwareUpgradeMessage()
        {
            LicenseManager.Validate(typeof(StartFirmwareUpgradeMessage));
        }
    }
}

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    /// <summary>
    /// Sends the type and partition of every zone in one message, so the payload grows with the
    /// array.
    /// </summary>
    [LicenseProvider(typeof(Licensing3.LicenseKeyProvider))]
    public sealed class ZoneInformationDownloadMessage : BaseHlxMessage
    {
        public ZoneInformationDownloadMessage(int netid, byte[] authcode, HlxZoneInfo[] zones) : base(netid, authcode)
        {
            NoOpTracer.Touch();
            Command = (eHlxCommands)90;
            ExpectedResponse = (eHlxCommands)130;
            // Two AuthCode bytes, then two bytes per zone in array order, zone type then partition.
            // For example, two zones give {AuthCode[0], AuthCode[1], type1, part1, type2, part2}.
            Data = new byte[2 + ( zones.Length * 2 )];
            Data[0] = AuthCode[0];
            Data[1] = AuthCode[1];
            for ( int i = 0; i < zones.Length; i++ )
            {
                Data[2 + ( i * 2 )] = zones[i].wZoneType;
                Data[3 + ( i * 2 )] = zones[i].wPartition;
            }
        }

        static ZoneInformationDownloadMessage()
        {
            LicenseManager.Validate(typeof(ZoneInformationDownloadMessage));
        }
    }
}

namespace Composite
{
    /// <summary>
    /// Base for a message that stands for a queue of child messages. Subclasses set their own
    /// Command and an empty Data, fill the queue in their constructors, and the queue is drained
    /// through DequeueNext.
    /// </summary>
    [LicenseProvider(typeof(Licensing3.LicenseKeyProvider))]
    internal abstract class ILinkedMessage : Brarenix.Musketeer.Server.Messages.HlxProtocol.BaseHlxMessage
    {
        /// <summary>
        /// Children in send order, with index 0 the next to go out. It is protected so derived
        /// classes such as FirmwareUpgradeMessage can insert at the front themselves.
        /// </summary>
        protected readonly List<BaseHlxMessage> children;

        /// <summary>
        /// The child DequeueNext returned last. It is null until the first DequeueNext, and it
        /// keeps the last child once the queue is empty, because DequeueNext does not touch it when
        /// there is nothing to take.
        /// </summary>
        private BaseHlxMessage currentMessage;

        [SpecialName]
        internal bool HasChildren()
        {
            return children.Count > 0;
        }

        [SpecialName]
        internal int ChildCount()
        {
            return children.Count;
        }

        /// <summary>
        /// The sequence is copied into a new list, so later changes to the caller's collection do
        /// not reach the queue. A null messages throws ArgumentNullException from the List
        /// constructor.
        /// </summary>
        protected ILinkedMessage( int netid, byte[] authcode, IEnumerable<BaseHlxMessage> messages ) : base( netid, authcode )
        {
            NoOpTracer.Touch();
            children = new List<BaseHlxMessage>( messages );
            // 255 stays the expected response of every composite in this file, because none of the
            // derived constructors sets ExpectedResponse again.
            ExpectedResponse = ( eHlxCommands )255;
        }

        /// <summary>
        /// Starts with an empty queue for subclasses that add their children with AddChild.
        /// </summary>
        protected ILinkedMessage( int netid, byte[] authcode ) : base( netid, authcode )
        {
            NoOpTracer.Touch();
            children = new List<BaseHlxMessage>();
            ExpectedResponse = ( eHlxCommands )255;
        }

        /// <summary>
        /// Appends at the back, so the order of AddChild calls in a constructor is the order
        /// DequeueNext returns the children.
        /// </summary>
        internal void AddChild( BaseHlxMessage message ) { children.Add( message ); }

        /// <summary>
        /// Takes the front child, removes it from the queue and remembers it for CheckResponse; on
        /// an empty queue it returns null. For example, with children [A, B], two calls return A
        /// then B, and a third returns null while CheckResponse still asks B.
        /// </summary>
        public BaseHlxMessage DequeueNext()
        {
            if ( children == null || children.Count == 0 )
            {
                return null;
            }

            currentMessage = children[0];
            children.RemoveAt( 0 );
            return currentMessage;
        }

        /// <summary>
        /// Puts a message ahead of everything queued, so pushing X and then Y returns Y first, then
        /// X.
        /// </summary>
        public void PushChild( BaseHlxMessage message ) { children.Insert( 0, message ); }

        /// <summary>
        /// The composite has no answer of its own to check; the reply is judged by the child taken
        /// last. Calling this before the first DequeueNext throws NullReferenceException on the
        /// null currentMessage.
        /// </summary>
        public override bool CheckResponse( eHlxCommands command )
        {
            return currentMessage.CheckResponse( command );
        }

        static ILinkedMessage()
        {
            LicenseManager.Validate(typeof(ILinkedMessage));
        }
    }
}

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    /// <summary>
    /// Asks for the configuration of one automation device, chosen by the selector byte after the
    /// AuthCode.
    /// </summary>
    [LicenseProvider(typeof(Licensing3.LicenseKeyProvider))]
    public sealed class AutomationConfigurationRequestMessage : BaseHlxMessage
    {
        public AutomationConfigurationRequestMessage(int netid, byte[] authcode, byte device) : base(netid, authcode)
        {
            NoOpTracer.Touch();
            Command = (eHlxCommands)98;
            ExpectedResponse = (eHlxCommands)226;
            Data = new byte[3];
            Data[0] = AuthCode[0];
            Data[1] = AuthCode[1];
            // ActivationConfigurationRequestMessage sends this with device 0 and then with device
            // 1.
            Data[2] = device;
        }

        static AutomationConfigurationRequestMessage()
        {
            LicenseManager.Validate(typeof(AutomationConfigurationRequestMessage));
        }
    }
}

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    [LicenseProvider(typeof(Licensing3.LicenseKeyProvider))]
    public sealed class AutomationKeyOptionRequestMessage : BaseHlxMessage
    {
        public AutomationKeyOptionRequestMessage(int netid, byte[] authcode) : base(netid, authcode)
        {
            NoOpTracer.Touch();
            Command = (eHlxCommands)109;
            // As in every request here except the keep-alive, the expected reply is the command
            // plus 128: 109 + 128 = 237.
            ExpectedResponse = (eHlxCommands)237;
            // Data is the AuthCode array itself, not a copy, so the payload is the whole AuthCode,
            // and a later change to either array shows in both.
            Data = AuthCode;
        }

        static AutomationKeyOptionRequestMessage()
        {
            LicenseManager.Validate(typeof(AutomationKeyOptionRequestMessage));
        }
    }
}

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    [LicenseProvider(typeof(Licensing3.LicenseKeyProvider))]
    public sealed class CommunicationNumbersAndCodesRequestMessage : BaseHlxMessage
    {
        public CommunicationNumbersAndCodesRequestMessage(int netid, byte[] authcode) : base(netid, authcode)
        {
            NoOpTracer.Touch();
            Command = (eHlxCommands)100;
            ExpectedResponse = (eHlxCommands)228;
            // Same AuthCode-only payload as the key option request;
            // ZonesConfigurationRequestMessage queues this one first.
            Data = AuthCode;
        }

        static CommunicationNumbersAndCodesRequestMessage()
        {
            LicenseManager.Validate(typeof(CommunicationNumbersAndCodesRequestMessage));
        }
    }
}

namespace InstallerBundles
{
    [LicenseProvider(typeof(Licensing3.LicenseKeyProvider))]
    internal sealed class LegacyPanelInformationRequestMessage : Composite.ILinkedMessage
    {
        public LegacyPanelInformationRequestMessage(int netid, byte[] authcode) : base(netid, authcode)
        {
            NoOpTracer.Touch();
            // The parent shares command 104 with PanelInformationRequestMessage, but it has an
            // empty Data and keeps 255 as its expected response. Its children ask for the
            // installer code first, then the panel information.
            Command = (eHlxCommands)104;
            Data = new byte[0];
            AddChild( new Brarenix.Musketeer.Server.Messages.HlxProtocol.InstallerCodeRequestMessage( netid, authcode ) );
            AddChild( new Brarenix.Musketeer.Server.Messages.HlxProtocol.PanelInformationRequestMessage( netid, authcode ) );
        }

        static LegacyPanelInformationRequestMessage()
        {
            LicenseManager.Validate(typeof(LegacyPanelInformationRequestMessage));
        }
    }
}

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    /// <summary>
    /// Sends one file number after the AuthCode, three bytes in all.
    /// </summary>
    [LicenseProvider(typeof(Licensing3.LicenseKeyProvider))]
    public sealed class SoundSelectedVoiceMessage : BaseHlxMessage
    {
        public SoundSelectedVoiceMessage(int netid, byte[] authcode, byte filenum) : base(netid, authcode)
        {
            NoOpTracer.Touch();
            Command = (eHlxCommands)23;
            ExpectedResponse = (eHlxCommands)130;
            Data = new byte[3];
            Data[0] = AuthCode[0];
            Data[1] = AuthCode[1];
            Data[2] = filenum;
        }

        static SoundSelectedVoiceMessage()
        {
            LicenseManager.Validate(typeof(SoundSelectedVoiceMessage));
        }
    }
}

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    [LicenseProvider(typeof(Licensing3.LicenseKeyProvider))]
    public sealed class EnrollingRequestMessage : BaseHlxMessage
    {
        public EnrollingRequestMessage(int netid, byte[] authcode, EnrollmentType type) : base(netid, authcode)
        {
            NoOpTracer.Touch();
            Command = (eHlxCommands)101;
            ExpectedResponse = (eHlxCommands)229;
            Data = new byte[3];
            Data[0] = AuthCode[0];
            Data[1] = AuthCode[1];
            // EnrollmentType is cast to byte, so the enum's numeric value is what picks the
            // section.
            Data[2] = ( byte )type;
        }

        static EnrollingRequestMessage()
        {
            LicenseManager.Validate(typeof(EnrollingRequestMessage));
        }
    }
}

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    [LicenseProvider(typeof(Licensing3.LicenseKeyProvider))]
    public sealed class EventsLogIndexRequestMessage : BaseHlxMessage
    {
        public EventsLogIndexRequestMessage(int netid, byte[] authcode) : base(netid, authcode)
        {
            NoOpTracer.Touch();
            Command = (eHlxCommands)114;
            ExpectedResponse = (eHlxCommands)242;
            Data = AuthCode;
        }

        /// <summary>
        /// Pooling is set after the chained constructor has built Data, and it does not change the
        /// payload.
        /// </summary>
        public EventsLogIndexRequestMessage(int netid, byte[] authcode, bool pooling) : this(netid, authcode)
        {
            NoOpTracer.Touch();
            Pooling = pooling;
        }

        static EventsLogIndexRequestMessage()
        {
            LicenseManager.Validate(typeof(EventsLogIndexRequestMessage));
        }
    }
}

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    [LicenseProvider(typeof(Licensing3.LicenseKeyProvider))]
    public sealed class EventsLogRequestMessage : BaseHlxMessage
    {
        public EventsLogRequestMessage(int netid, byte[] authcode, byte offset, bool pooling) : base(netid, authcode)
        {
            NoOpTracer.Touch();
            Command = (eHlxCommands)103;
            ExpectedResponse = (eHlxCommands)231;
            Pooling = pooling;
            // Offset holds the same value as Data[2], so the page number can be read back without
            // parsing Data.
            Offset = offset;
            Data = new byte[3];
            Data[0] = AuthCode[0];
            Data[1] = AuthCode[1];
            Data[2] = offset;
        }

        static EventsLogRequestMessage()
        {
            LicenseManager.Validate(typeof(EventsLogRequestMessage));
        }

        /// <summary>
        /// Set only in the constructor, through the private setter.
        /// </summary>
        public byte Offset
        {
            get => offset;
            private set => offset = value;
        }

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private byte offset;
    }
}

namespace AutomationBundles
{
    [LicenseProvider(typeof(Licensing3.LicenseKeyProvider))]
    internal sealed class ActivationConfigurationRequestMessage : Composite.ILinkedMessage
    {
        public ActivationConfigurationRequestMessage(int netid, byte[] authcode) : base(netid, authcode)
        {
            NoOpTracer.Touch();
            // Shares command 98 with AutomationConfigurationRequestMessage. The children are
            // queued as device 0, device 1, then the key options.
            Command = (eHlxCommands)98;
            Data = new byte[0];
            AddChild( new Brarenix.Musketeer.Server.Messages.HlxProtocol.AutomationConfigurationRequestMessage( netid, authcode, 0 ) );
            AddChild( new Brarenix.Musketeer.Server.Messages.HlxProtocol.AutomationConfigurationRequestMessage( netid, authcode, 1 ) );
            AddChild( new Brarenix.Musketeer.Server.Messages.HlxProtocol.AutomationKeyOptionRequestMessage( netid, authcode ) );
        }

        static ActivationConfigurationRequestMessage()
        {
            LicenseManager.Validate(typeof(ActivationConfigurationRequestMessage));
        }
    }
}

namespace CommunicationBundles
{
    [LicenseProvider(typeof(Licensing3.LicenseKeyProvider))]
    internal sealed class ZonesConfigurationRequestMessage : Composite.ILinkedMessage
    {
        public ZonesConfigurationRequestMessage(int netid, byte[] authcode) : base(netid, authcode)
        {
            NoOpTracer.Touch();
            // The three children ask for communication numbers and codes, GPRS settings and global
            // communication settings, in that order; none of them asks for zones.
            Command = (eHlxCommands)355;
            Data = new byte[0];
            AddChild( new Brarenix.Musketeer.Server.Messages.HlxProtocol.CommunicationNumbersAndCodesRequestMessage( netid, authcode ) );
            AddChild( new Brarenix.Musketeer.Server.Messages.HlxProtocol.GPRSSettingsRequestMessage( netid, authcode ) );
            AddChild( new Brarenix.Musketeer.Server.Messages.HlxProtocol.GlobalCommunicationSettingsRequestMessage( netid, authcode ) );
        }

        static ZonesConfigurationRequestMessage()
        {
            LicenseManager.Validate(typeof(ZonesConfigurationRequestMessage));
        }
    }
}

namespace EmptyBundles
{
    [LicenseProvider(typeof(Licensing3.LicenseKeyProvider))]
    internal sealed class PanelTypeInformationRequestMessage : Composite.ILinkedMessage
    {
        public PanelTypeInformationRequestMessage(int netid, byte[] authcode, bool isHlx40) : base(netid, authcode)
        {
            NoOpTracer.Touch();
            // Shares command 101 with EnrollingRequestMessage, whose instances make up the whole
            // queue.
            Command = (eHlxCommands)101;
            // The children ask for the enrolling sections in order: history, building, devices, and
            // for an HLX40 the expanders as well.
            Data = new byte[0];
            AddChild( new Brarenix.Musketeer.Server.Messages.HlxProtocol.EnrollingRequestMessage( netid, authcode, EnrollmentType.HISTORY ) );
            AddChild( new Brarenix.Musketeer.Server.Messages.HlxProtocol.EnrollingRequestMessage( netid, authcode, EnrollmentType.BUILDING ) );
            AddChild( new Brarenix.Musketeer.Server.Messages.HlxProtocol.EnrollingRequestMessage( netid, authcode, EnrollmentType.DEVICES ) );
            if ( isHlx40 )
            {
                AddChild( new Brarenix.Musketeer.Server.Messages.HlxProtocol.EnrollingRequestMessage( netid, authcode, EnrollmentType.EXPANDERS ) );
            }
        }

        static PanelTypeInformationRequestMessage()
        {
            LicenseManager.Validate(typeof(PanelTypeInformationRequestMessage));
        }
    }
}

namespace SpareBundles
{
    [LicenseProvider(typeof(Licensing3.LicenseKeyProvider))]
    internal sealed class BlockRequestMessage : Composite.ILinkedMessage
    {
        public BlockRequestMessage(int netid, byte[] authcode, int eventsnum, bool pooling) : base(netid, authcode)
        {
            NoOpTracer.Touch();
            Command = (eHlxCommands)103;
            Data = new byte[0];
            // The parent's Pooling is set here, and the same value is passed to every child below.
            Pooling = pooling;
            // The events log is read in pages of 31 events, at most 250 events, so 250 gives 9
            // children with offsets 0 to 8. A count of zero or less adds none.
            if ( eventsnum > 250 )
            {
                eventsnum = 250;
            }

            // Rounds up to whole pages of 31. For example, 40 events give 40 / 31 = 1, plus 1 for
            // the remainder 9, so two children with offsets 0 and 1; exactly 31 events give one
            // child.
            var times = ( byte )( ( eventsnum / 31 ) + ( ( eventsnum % 31 ) > 0 ? 1 : 0 ) );
            for ( byte i = 0; i < times; i++ )
            {
                AddChild( new Brarenix.Musketeer.Server.Messages.HlxProtocol.EventsLogRequestMessage( netid, authcode, i, pooling ) );
            }
        }

        static BlockRequestMessage()
        {
            LicenseManager.Validate(typeof(BlockRequestMessage));
        }
    }
}

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    [LicenseProvider(typeof(Licensing3.LicenseKeyProvider))]
    public sealed class GlobalCommunicationSettingsRequestMessage : BaseHlxMessage
    {
        public GlobalCommunicationSettingsRequestMessage(int netid, byte[] authcode) : base(netid, authcode)
        {
            NoOpTracer.Touch();
            Command = (eHlxCommands)99;
            // Queued last by ZonesConfigurationRequestMessage, and its reply 227 is 99 plus 128.
            ExpectedResponse = (eHlxCommands)227;
            Data = AuthCode;
        }

        static GlobalCommunicationSettingsRequestMessage()
        {
            LicenseManager.Validate(typeof(GlobalCommunicationSettingsRequestMessage));
        }
    }
}

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    [LicenseProvider(typeof(Licensing3.LicenseKeyProvider))]
    public sealed class GPRSSettingsRequestMessage : BaseHlxMessage
    {
        public GPRSSettingsRequestMessage(int netid, byte[] authcode) : base(netid, authcode)
        {
            NoOpTracer.Touch();
            Command = (eHlxCommands)91;
            // Queued second by ZonesConfigurationRequestMessage, between the communication numbers
            // and the global settings.
            ExpectedResponse = (eHlxCommands)219;
            Data = AuthCode;
        }

        static GPRSSettingsRequestMessage()
        {
            LicenseManager.Validate(typeof(GPRSSettingsRequestMessage));
        }
    }
}

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    [LicenseProvider(typeof(Licensing3.LicenseKeyProvider))]
    public sealed class InstallerCodeRequestMessage : BaseHlxMessage
    {
        public InstallerCodeRequestMessage(int netid, byte[] authcode) : base(netid, authcode)
        {
            NoOpTracer.Touch();
            Command = (eHlxCommands)105;
            // LegacyPanelInformationRequestMessage queues this before
            // PanelInformationRequestMessage.
            ExpectedResponse = (eHlxCommands)233;
            Data = AuthCode;
        }

        static InstallerCodeRequestMessage()
        {
            LicenseManager.Validate(typeof(InstallerCodeRequestMessage));
        }
    }
}

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    [LicenseProvider(typeof(Licensing3.LicenseKeyProvider))]
    public sealed class KeepAliveRequestMessage : BaseHlxMessage
    {
        /// <summary>
        /// Passes null as the AuthCode and never reads AuthCode, so its payload is empty. It is the
        /// one request here whose expected reply is not its command plus 128.
        /// </summary>
        public KeepAliveRequestMessage(int netid, bool pooling) : base(netid, null)
        {
            NoOpTracer.Touch();
            Command = (eHlxCommands)30;
            ExpectedResponse = (eHlxCommands)87;
            Pooling = pooling;
            Data = new byte[0];
        }

        static KeepAliveRequestMessage()
        {
            LicenseManager.Validate(typeof(KeepAliveRequestMessage));
        }
    }
}

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    [LicenseProvider(typeof(Licensing3.LicenseKeyProvider))]
    public sealed class MaintenanceConfigurationRequestMessage : BaseHlxMessage
    {
        public MaintenanceConfigurationRequestMessage(int netid, byte[] authcode) : base(netid, authcode)
        {
            NoOpTracer.Touch();
            // No composite in this file queues this request.
            Command = (eHlxCommands)108;
            ExpectedResponse = (eHlxCommands)236;
            Data = AuthCode;
        }

        static MaintenanceConfigurationRequestMessage()
        {
            LicenseManager.Validate(typeof(MaintenanceConfigurationRequestMessage));
        }
    }
}

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    [LicenseProvider(typeof(Licensing3.LicenseKeyProvider))]
    public sealed class MessagesConfigurationRequestMessage : BaseHlxMessage
    {
        public MessagesConfigurationRequestMessage(int netid, byte[] authcode) : base(netid, authcode)
        {
            NoOpTracer.Touch();
            // No composite in this file queues this request either; its payload is the AuthCode
            // alone.
            Command = (eHlxCommands)107;
            ExpectedResponse = (eHlxCommands)235;
            Data = AuthCode;
        }

        static MessagesConfigurationRequestMessage()
        {
            LicenseManager.Validate(typeof(MessagesConfigurationRequestMessage));
        }
    }
}

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    [LicenseProvider(typeof(Licensing3.LicenseKeyProvider))]
    public sealed class PanelInformationRequestMessage : BaseHlxMessage
    {
        public PanelInformationRequestMessage(int netid, byte[] authcode) : base(netid, authcode)
        {
            NoOpTracer.Touch();
            Command = (eHlxCommands)104;
            ExpectedResponse = (eHlxCommands)232;
            Data = AuthCode;
        }

        /// <summary>
        /// As with the events log index request, this overload only adds the Pooling flag; the
        /// payload comes from the other constructor.
        /// </summary>
        public PanelInformationRequestMessage(int netid, byte[] authcode, bool pooling) : this(netid, authcode)
        {
            NoOpTracer.Touch();
            Pooling = pooling;
        }

        static PanelInformationRequestMessage()
        {
            LicenseManager.Validate(typeof(PanelInformationRequestMessage));
        }
    }
}

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
    [LicenseProvider(typeof(Licensing3.LicenseKeyProvider))]
    public sealed class SecurityConfigurationRequestMessage : BaseHlxMessage
    {
        public SecurityConfigurationRequestMessage(int netid, byte[] authcode) : base(netid, authcode)
        {
            NoOpTracer.Touch();
            // Payload is the AuthCode alone, and the reply 225 is 97 plus 128, following the
            // request pattern.
            Command = (eHlxCommands)97;
            ExpectedResponse = (eHlxCommands)225;
            Data = AuthCode;
        }

        static SecurityConfigurationRequestMessage()
        {
            LicenseManager.Validate(typeof(SecurityConfigurationRequestMessage));
        }
    }
}
