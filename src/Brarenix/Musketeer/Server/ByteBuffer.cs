using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server
{
    /// <summary>
    /// Receive buffer of a network. Bytes read from the connection are appended until
    /// CheckAnswer finds a whole frame in them. The network reads the frame through the indexer
    /// at the position CheckAnswer returns and empties the buffer with ClearBuffer.
    /// Frame of the AC-215 and HLX panels, as BaseProtocolMessage.CreateMessage builds it:
    ///  0-3  FF FF FF 55
    ///  4-7  destination system and id, source system and id
    ///  8    message number
    ///  9    length L: the data plus the command byte
    ///  10   command
    ///  11   data, up to byte 9 + L
    ///  then one checksum byte (sum of bytes 4 to 9 + L, low 8 bits) or two CRC bytes
    ///  (BaseProtocolMessage.GetCRC over bytes 4 to 9 + L, high byte first).
    /// </summary>
    public class ByteBuffer : IEnumerable<byte>
    {
        /// <summary>
        /// Header bytes before the data.
        /// </summary>
        protected const int HEADER_SIZE = 11;

        private const int INITIAL_SIZE = 4096;

        /// <summary>
        /// The four bytes every frame starts with.
        /// </summary>
        protected static readonly byte[] FrameStart = { 0xFF, 0xFF, 0xFF, 0x55 };

        /// <summary>
        /// What CheckAnswer makes of the bytes at the start of the buffer.
        /// </summary>
        protected enum FrameState
        {
            /// <summary>More bytes are needed.</summary>
            Incomplete,
            /// <summary>A whole frame that passed every check.</summary>
            Valid,
            /// <summary>A malformed or unwanted frame; it is dropped.</summary>
            Refused
        }

        protected readonly object objLock = new object();

        protected byte[] arrBuffer = new byte[INITIAL_SIZE];

        protected int iCount;

        /// <summary>
        /// Length of the frame CheckAnswer last returned; the next call drops it first.
        /// </summary>
        protected int iFrameLength;

        /// <summary>
        /// Logs every refused frame. Static, so one setting serves the buffers of all networks.
        /// </summary>
        public static bool LogHeaderErrors { get; set; }

        /// <summary>
        /// Name of the buffer, given to the thread that reads into it.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Byte at a position in the buffer. Positions past the bytes received read 0, up to the
        /// size of the buffer (4096 bytes at least).
        /// </summary>
        public byte this[int index]
        {
            get { return arrBuffer[index]; }
        }

        /// <summary>
        /// Appends data and looks for the first whole valid frame. Bytes before a frame start are
        /// dropped, so a frame found is moved to position 0. A frame whose check bytes are wrong
        /// is refused and dropped, and so is one whose message number (byte 8) is not msgNum when
        /// checkNum is set. An incomplete frame stays for the next read; a frame returned is
        /// dropped by the next call, if ClearBuffer has not emptied the buffer before.
        /// </summary>
        /// <returns>position of the frame, or -1 when there is no valid frame yet</returns>
        public int CheckAnswer(byte[] data, bool checkNum, int msgNum)
        {
            return FindFrame(data, () => CheckFrame(checkNum, msgNum));
        }

        /// <summary>
        /// A frame with checksum or CRC, as BaseProtocolMessage.CreateMessage builds it, at
        /// position 0.
        /// </summary>
        private FrameState CheckFrame(bool checkNum, int msgNum)
        {
            if (iCount < HEADER_SIZE)
            {
                return FrameState.Incomplete;
            }
            // Last byte covered by the checksum or CRC.
            int end = 9 + arrBuffer[9];
            if (iCount < end + 2)
            {
                return FrameState.Incomplete;
            }
            bool crcOk = iCount >= end + 3 && BaseProtocolMessage.GetCRC(arrBuffer, 4, end - 3) == ((arrBuffer[end + 1] << 8) | arrBuffer[end + 2]);
            bool checksumOk = arrBuffer[end + 1] == (byte)GetSum(4, end);
            if (!crcOk && !checksumOk)
            {
                // With one byte missing this may still be a CRC frame.
                if (iCount < end + 3)
                {
                    return FrameState.Incomplete;
                }
                LogRefused("bad checksum", end + 3);
                return FrameState.Refused;
            }
            if (checkNum && arrBuffer[8] != (byte)msgNum)
            {
                LogRefused("message number " + arrBuffer[8] + " instead of " + (byte)msgNum, end + 3);
                return FrameState.Refused;
            }
            iFrameLength = crcOk ? end + 3 : end + 2;
            return FrameState.Valid;
        }

        /// <summary>
        /// Drops the frame returned last time and appends data, then drops the bytes before the
        /// first frame start and asks checkFrame about the frame at position 0 until one is valid
        /// or more bytes are needed. A refused frame loses its first byte, so the search goes on
        /// after it. checkFrame sets iFrameLength of a valid frame.
        /// </summary>
        protected int FindFrame(byte[] data, Func<FrameState> checkFrame)
        {
            lock (objLock)
            {
                Discard(Math.Min(iFrameLength, iCount));
                iFrameLength = 0;
                Append(data);
                while (true)
                {
                    int pos = IndexOfFrameStart();
                    if (pos == -1)
                    {
                        // Up to 3 trailing FF bytes may begin the next frame.
                        int keep = 0;
                        while (keep < 3 && keep < iCount && arrBuffer[iCount - 1 - keep] == 0xFF)
                        {
                            keep++;
                        }
                        Discard(iCount - keep);
                        return -1;
                    }
                    Discard(pos);
                    switch (checkFrame())
                    {
                        case FrameState.Valid:
                            return 0;
                        case FrameState.Incomplete:
                            return -1;
                        default:
                            Discard(1);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Sum of the bytes from start to end, both included.
        /// </summary>
        protected int GetSum(int start, int end)
        {
            int num = 0;
            for (int i = start; i <= end; i++)
            {
                num += arrBuffer[i];
            }
            return num;
        }

        protected void LogRefused(string reason, int length)
        {
            if (LogHeaderErrors)
            {
                RILCommonDebug.DBG(Name + " frame refused, " + reason + ": " + ToString(0, length));
            }
        }

        private int IndexOfFrameStart()
        {
            for (int i = 0; i + FrameStart.Length <= iCount; i++)
            {
                if (arrBuffer[i] == FrameStart[0] && arrBuffer[i + 1] == FrameStart[1] && arrBuffer[i + 2] == FrameStart[2] && arrBuffer[i + 3] == FrameStart[3])
                {
                    return i;
                }
            }
            return -1;
        }

        private void Append(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return;
            }
            if (iCount + data.Length > arrBuffer.Length)
            {
                Array.Resize(ref arrBuffer, Math.Max(arrBuffer.Length * 2, iCount + data.Length));
            }
            Array.Copy(data, 0, arrBuffer, iCount, data.Length);
            iCount += data.Length;
        }

        /// <summary>
        /// Drops the first count bytes; the freed end reads 0 again.
        /// </summary>
        private void Discard(int count)
        {
            if (count <= 0)
            {
                return;
            }
            Array.Copy(arrBuffer, count, arrBuffer, 0, iCount - count);
            Array.Clear(arrBuffer, iCount - count, count);
            iCount -= count;
        }

        /// <summary>
        /// Appends data without looking for a frame, as the modem's text answers are read.
        /// </summary>
        public void CopyFrom(byte[] data)
        {
            lock (objLock)
            {
                Append(data);
            }
        }

        /// <summary>
        /// Copies the buffer from start into the whole of arr.
        /// </summary>
        public void CopyTo(int start, byte[] arr)
        {
            CopyTo(start, arr, arr.Length);
        }

        /// <summary>
        /// Copies count bytes of the buffer from start to the beginning of arr.
        /// </summary>
        public void CopyTo(int start, byte[] arr, int count)
        {
            Array.Copy(arrBuffer, start, arr, 0, count);
        }

        /// <summary>
        /// A new array with count bytes of the buffer from start.
        /// </summary>
        public byte[] GetArray(int start, int count)
        {
            byte[] arr = new byte[count];
            CopyTo(start, arr, count);
            return arr;
        }

        /// <summary>
        /// The bytes received, read as ASCII text.
        /// </summary>
        public string GetString()
        {
            return GetString(0, iCount);
        }

        /// <summary>
        /// count bytes from start, read as ASCII text.
        /// </summary>
        public string GetString(int start, int count)
        {
            return Encoding.ASCII.GetString(arrBuffer, start, count);
        }

        /// <summary>
        /// Empties the buffer.
        /// </summary>
        public void ClearBuffer()
        {
            lock (objLock)
            {
                Array.Clear(arrBuffer, 0, iCount);
                iCount = 0;
                iFrameLength = 0;
            }
        }

        /// <summary>
        /// count bytes from start in hex, e.g. "FF FF FF 55"; stops at the last byte received.
        /// </summary>
        public string ToString(int start, int count)
        {
            count = Math.Min(count, iCount - start);
            return count > 0 ? BitConverter.ToString(arrBuffer, start, count).Replace("-", " ") : string.Empty;
        }

        /// <summary>
        /// The bytes received, so that ToArray, Skip and the like of Linq read them.
        /// </summary>
        public IEnumerator<byte> GetEnumerator()
        {
            for (int i = 0; i < iCount; i++)
            {
                yield return arrBuffer[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// The bytes in hex, e.g. "FF FF FF 55"; null gives an empty string.
        /// </summary>
        public static string ByteArrToString(byte[] arr)
        {
            return arr == null ? string.Empty : BitConverter.ToString(arr).Replace("-", " ");
        }

        /// <summary>
        /// True when every byte equals value. A null or empty array counts as uniform.
        /// </summary>
        public static bool IsArrayUniform(byte[] arr, byte value = 0)
        {
            return arr == null || arr.All(b => b == value);
        }

        /// <summary>
        /// True when both arrays hold the same bytes, or both are null.
        /// </summary>
        public static bool CompareArrays(byte[] arr1, byte[] arr2)
        {
            if (arr1 == null || arr2 == null)
            {
                return arr1 == arr2;
            }
            return arr1.SequenceEqual(arr2);
        }
    }
}
