using System;
using System.Globalization;
using Brarenix.Musketeer.Shared.ACEntities;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
	/// <summary>
	/// Summary description for CommunicationNumbersAndCodesDownloadMessage.
	/// </summary>
	public sealed class CommunicationNumbersAndCodesDownloadMessage : BaseHlxMessage
	{
		/// <summary>
		/// Packs dial digits two per byte. '*' and ',' become A, '#' becomes C, and F pads to
		/// length. For example, "12#" with length 4 gives 0x12, 0xCF before FlipNibbels.
		/// </summary>
		private void WriteDialString(string value, int offset, int length)
		{
			value = value.Replace('*', 'A').Replace(',', 'A').Replace('#', 'C').PadRight(length, 'F');
			for (int i = 0; i < length; i += 2)
			{
				base.Data[offset + (i >> 1)] = AbstractHlxPanelInfo.FlipNibbels(byte.Parse(value.Substring(i, 2), NumberStyles.HexNumber));
			}
		}
	}
}
