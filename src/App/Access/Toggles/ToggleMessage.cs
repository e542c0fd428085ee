/*
 * Holds an enabled flag that can be read publicly but changed only inside the class, and hides it
 * from the debugger. A nested singleton appends a formatted byte and a separator to a string. Its
 * shape fits folding a byte sequence into text.
 */
using System;
using Brarenix.Musketeer.Server.Messages.Protocol825;

namespace App.Access.Toggles
{
    internal sealed class ToggleMessage : BaseAc825ProtocolMessage
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool enabled;

        public bool GetEnabled() => enabled;

        private void SetEnabled(bool value) => enabled = value;

        [Serializable]
        private sealed class StringAppender
        {
            public static readonly ToggleMessage.StringAppender AppenderInstance;

            public static Func<string, byte, string> ByteAppender;

            static StringAppender()
            {
                AppenderInstance = new ToggleMessage.StringAppender();
            }

            /// <summary>
            /// Each call appends the byte, formatted with a looked-up format string, and then a
            /// looked-up suffix to the current text.
            /// </summary>
            internal string AppendByte(string current, byte value) => current + value.ToString(Resources.CryptoHelper.LookupString(7630)) + Resources.CryptoHelper.LookupString(3388);
        }
    }
}
