using Brarenix.Musketeer.Shared.ACEntities;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;


namespace Brarenix.Musketeer.Server.Messages.HlxProtocol
{
	/// <summary>
	/// Summary description for ChangeBoudrateMessage.
	/// </summary>
	public sealed class ChangeBoudrateMessage : BaseHlxMessage
	{
		/// <summary>
		/// Network type and baud rate, both set only from inside this class.
		/// </summary>
		public eHlxNetworkType NetType
		{
			get;
			private set;
		}

		public int Baudrate
		{
			get;
			private set;
		}
	}
}
