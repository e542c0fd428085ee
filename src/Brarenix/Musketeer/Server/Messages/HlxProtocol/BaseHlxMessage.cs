/*
 * Base for HLX panel messages: subclasses set Command, ExpectedResponse and Data in their
 * constructors, and GetMessage wraps Data into a frame through the inherited CreateMessage. The
 * auth code is kept only for subclasses to copy into Data. Setting Pooling also sets the send
 * priority, and CheckResponse matches a reply command against ExpectedResponse.
 */
using System;
using System.Globalization;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Server.Messages.Protocol;
using System.Linq;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
	/// <summary>
	/// Summary description for BaseHlxMessage
	/// </summary>
	public abstract class BaseHlxMessage : BaseProtocolMessage
	{
		protected byte[] AuthCode { get; private set; }

		public eHlxCommands Command { get; protected set; }

		public eHlxCommands ExpectedResponse { get; protected set; }

		public bool Pooling
		{
			get
			{
				return this.pooling;
			}
			protected set
			{
				this.pooling = value;
				// Pooling messages get priority 100, all others 1.
				base.Priority = (short)(this.pooling ? 100 : 1);
			}
		}

		/// <summary>
		/// The message id is always 0 here, so equality and hashing depend on network id, command
		/// and Data.
		/// </summary>
		protected BaseHlxMessage(int netid, byte[] authcode) : base(0, netid)
		{
			this.AuthCode = authcode;
		}

		public override byte[] GetMessage(byte ver)
		{
			// The version is stored so ToString can rebuild the same frame later.
			this.bytVersion = ver;
			// Fixed addresses: destination system 1 and id 1, source system 1 and id 81; the
			// Command enum value becomes the command byte.
			return this.CreateMessage(1, 1, 1, 81, ver, (byte)this.Command, 0);
		}

		public override bool Equals(object obj)
		{
			BaseHlxMessage baseHlxMessage = obj as BaseHlxMessage;
			return baseHlxMessage != null && (base.MessageId == baseHlxMessage.MessageId && base.NetworkId == baseHlxMessage.NetworkId) && this.Command == baseHlxMessage.Command && object.Equals(this.Data, baseHlxMessage.Data);
		}

		public override int GetHashCode()
		{
			return base.MessageId ^ base.NetworkId ^ (int)this.Command ^ this.Data.GetHashCode();
		}

		public virtual bool CheckResponse(eHlxCommands response)
		{
			return response == this.ExpectedResponse;
		}

		public override string ToString()
		{
			byte[] message = this.GetMessage(this.bytVersion);
			return this.Command + ":" + message.Aggregate("", (string current, byte b) => current + b.ToString(CultureInfo.CurrentCulture) + ":");
		}

		/// <summary>
		/// Returns exactly 16 bytes: longer input is cut to 16 chars, shorter input is zero-padded,
		/// and each char keeps only its low 8 bits, so "AB" gives 0x41 0x42 then 14 zeros.
		/// </summary>
		protected static byte[] Convert2ByteArray(string strInput)
		{
			if (strInput.Length > 16)
			{
				strInput = strInput.Substring(0, 16);
			}
			char[] array = strInput.ToCharArray();
			byte[] array2 = new byte[16];
			for (int i = 0; i < array.Length; i++)
			{
				array2[i] = (byte)array[i];
			}
			return array2;
		}

		private bool pooling;
	}
}
