/*
 * Base for protocol messages: holds the network id, message id and Data, and turns Data into a
 * wire frame. CreateMessage lays out a 0xFF 0xFF 0xFF 0x55 preamble, the addressing, version,
 * length and command bytes, then Data, and ends with a one-byte additive checksum or a two-byte
 * CRC depending on IsCRC. Subclasses supply GetMessage, which picks the addresses and the command.
 */
using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
	/// <summary>
	/// Summary description for BaseProtocolMessage
	/// </summary>
	public abstract class BaseProtocolMessage:BaseMessage
	{
		protected byte bytVersion;

		public abstract byte[] GetMessage(byte ver);

		protected bool Equals(BaseProtocolMessage other)
		{
			return this.bytVersion == other.bytVersion && this.NetworkId == other.NetworkId && object.Equals(this.Data, other.Data);
		}

		public override int GetHashCode()
		{
			int num = this.bytVersion.GetHashCode();
			num = (num * 397 ^ this.NetworkId);
			// Combines version, network id and Data with the usual multiply-by-397 and XOR mixing.
			return num * 397 ^ ((this.Data != null) ? this.Data.GetHashCode() : 0);
		}

		protected virtual int DataLength
		{
			get
			{
				// One more than Data, so the length byte at offset 9 also counts the command byte
				// at offset 10.
				return this.Data.Length + 1;
			}
		}

		protected internal int NetworkId { get; protected set; }

		public virtual byte[] Data { get; protected set; }

		public int MessageId { get; protected set; }

		public bool IsCRC { get; protected set; }

		protected BaseProtocolMessage(int id, int netid)
		{
			this.MessageId = id;
			this.NetworkId = netid;
			this.IsCRC = false;
		}

		public override bool Equals(object obj)
		{
			// Equal only for the same runtime type; the protected overload then compares version,
			// network id and Data.
			return obj != null && (this == obj || (obj.GetType() == GetType() && Equals((BaseProtocolMessage)obj)));
		}

		public override string ToString()
		{
			return BitConverter.ToString(this.Data).Replace("-", " ");
		}

		/// <summary>
		/// CRC-16 with polynomial 0x1021 (4129), start value 0, bits taken most significant first,
		/// over count bytes from start.
		/// </summary>
		public static ushort GetCRC(byte[] arr, int start, int count)
		{
			ushort num = 0;
			for (int i = 0; i < count; i++)
			{
				num ^= (ushort)((int)arr[start + i] << 8);
				int j = 0;
				while (j < 8)
				{
					num = (ushort)(((num & 32768) > 0) ? (num << 1 ^ 4129) : (num << 1));
					j++;
				}
			}
			return (ushort)(65535 & num);
		}

		public virtual bool ValidUploadDataHardware(int hard, int board, BasePanelInfo panUpl)
		{
			return false;
		}

		protected virtual byte[] CreateMessage(byte destSys, byte destId, byte srcSys, byte srcId, byte ver, byte cmd, byte w825 = 0)
		{
			// 11 header bytes plus Data, plus one checksum byte or two CRC bytes; 2 bytes of Data
			// without CRC give a 14-byte frame.
			byte[] array = new byte[this.Data.Length + (this.IsCRC ? 13 : 12)];

            array[0] = 255;
			array[1] = 255;
			array[2] = 255;
			array[3] = 85;
			array[4] = destSys;
			array[5] = destId;
			array[6] = srcSys;
			array[7] = srcId;
			array[8] = ver;
			array[10] = cmd;
			// Only the low 8 bits of DataLength fit in this byte; longer data is logged as an
			// error and the frame is still built.
			array[9] = (byte)this.DataLength;
			bool flag = this.DataLength > 255;
			if (flag)
			{
				Brarenix.Musketeer.Shared.RILShared.RILCommonDebug.ErrorLog(new Exception("CreateMessage Data Length = " + this.DataLength + " > 255 for command: " + (AC215Commands)cmd), true, "video card evolution", "", 133);
			}
			Array.ConstrainedCopy(this.Data, 0, array, 11, this.Data.Length);
			if (this.IsCRC)
			{
				// The CRC covers offset 4 through the end of Data, that is addressing, version,
				// length, command and Data, and is stored high byte first.
				ushort crc = BaseProtocolMessage.GetCRC(array, 4, this.Data.Length + 7);
				array[array.Length - 2] = (byte)((int)(crc >> 8) & 255);
				array[array.Length - 1] = (byte)((int)crc & 255);
			}
			else
			{
				int checksum = BaseProtocolMessage.GetChecksum(array);
				array[array.Length - 1] = (byte)(checksum & 255);
			}
			return array;
		}

		/// <summary>
		/// Sums every byte from offset 4 up to but not including the last byte, where the checksum
		/// goes; only the low 8 bits are stored, so a sum of 0x1A3 gives 0xA3.
		/// </summary>
		protected static int GetChecksum(byte[] bytOut)
		{
			int num = 0;
			for (int i = 4; i < bytOut.Length - 1; i++)
			{
				num += (int)bytOut[i];
			}
			return num;
		}
	}
}
