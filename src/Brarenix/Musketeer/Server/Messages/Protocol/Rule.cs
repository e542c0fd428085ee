using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// One segment of a custom card format. A format's rules hold, in wByte, one character per bit
    /// of the card, most significant bit first; the segment is the bits marked with one of the
    /// characters asked for. 'D' marks binary data bits, 'B' data bits held as BCD digits and 'F'
    /// facility bits.
    /// </summary>
    internal sealed class Rule
    {
        internal const string DATA_CHARS = "DB";
        internal const string FACILITY_CHARS = "F";

        /// <summary>
        /// How far the segment's lowest bit is from the end of the card bits.
        /// </summary>
        internal int Shift { get; private set; }

        /// <summary>
        /// The number of bits in the segment; 0 when the format has none.
        /// </summary>
        internal int Length { get; private set; }

        internal ulong Mask { get; private set; }

        /// <summary>
        /// The character that marks the segment's first bit.
        /// </summary>
        internal char CharType { get; private set; }

        internal Rule(ReaderFormatInfo format, string chars)
        {
            var pattern = new System.Text.StringBuilder();
            if (format != null && format.Rules != null)
                foreach (ReaderRuleDataInfo rule in format.Rules)
                    foreach (byte b in rule.wByte)
                        pattern.Append((char)b);

            int first = -1, last = -1;
            for (int i = 0; i < pattern.Length; i++)
            {
                if (chars.IndexOf(pattern[i]) < 0)
                    continue;
                if (first < 0)
                    first = i;
                last = i;
            }

            if (first < 0)
                return;

            CharType = pattern[first];
            Length = last - first + 1;
            Shift = pattern.Length - 1 - last;
            Mask = Length >= 64 ? ulong.MaxValue : (1UL << Length) - 1;
        }
    }
}
