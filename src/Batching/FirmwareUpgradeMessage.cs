/*
 * Holds a queue of child HLX messages for a firmware upgrade, along with a retry counter and a way
 * to put an already sent message back at the front so it goes out next. ComputeCrc16 folds a byte
 * sequence into a 16-bit checksum, one byte at a time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Brarenix.Musketeer.Server.Messages.HlxProtocol;

namespace Batching
{
    [LicenseProvider( typeof( Licensing3.LicenseKeyProvider ) )]
    internal sealed class FirmwareUpgradeMessage : Composite.ILinkedMessage
    {
        static FirmwareUpgradeMessage()
        {
            LicenseManager.Validate(typeof(FirmwareUpgradeMessage));
        }

        [SpecialName]
        public int GetRetryCount() => retryCount;

        [SpecialName]
        private void SetRetryCount( int value ) => retryCount = value;

        /// <summary>
        /// Inserting at index 0 makes this message the next one DequeueNext returns, so two
        /// prepends come back in reverse order.
        /// </summary>
        public void PrependMessage( BaseHlxMessage message ) { children.Insert( 0, message ); }

        /// <summary>
        /// A negative or too large index does nothing. A valid index re-inserts that sent message
        /// at the front, ahead of anything already queued.
        /// </summary>
        public void RequeueSentMessage( int index )
        {
            if ( index >= 0 && index < sentMessages.Count )
            {
                children.Insert( 0, sentMessages[index] );
            }
        }

        private static ushort ComputeCrc16(IEnumerable<byte> data)
        {
            ushort num = 0;
            int[] array = {0, 1, 1, 0, 1, 0, 0, 1, 1, 0, 0, 1, 0, 1, 1, 0};
            foreach ( byte current in data )
            {
                // Each byte is XORed into the register's low byte and the register shifts right by
                // eight. The two nibble lookups decide whether the constant is XORed in, and then
                // the shifted byte is folded in twice. An empty sequence returns 0.
                ushort num2 = ( ushort )( ( current ^ num ) & byte.MaxValue );
                num >>= 8;
                if ( ( array[num2 & 15] ^ array[num2 >> 4] ) != 0 )
                {
                    num ^= 49153;
                }

                num2 <<= 6;
                num ^= num2;
                num2 <<= 1;
                num ^= num2;
            }

            return num;
        }

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private int retryCount;

        private readonly List<BaseHlxMessage> sentMessages;
    }
}
