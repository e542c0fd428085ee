using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A camera of a ViTrax video server.
	/// </summary>
	[Serializable]
	public class CameraViTraxInfo : BaseEntityInfo
	{
		/// <summary>
		/// The ViTrax server the camera belongs to.
		/// </summary>
		public int ServerVitraxId;

		/// <summary>
		/// The network, panel and reader the camera watches, 0 for none.
		/// </summary>
		public int NetworkId;

		public int PanelId;

		public int ReaderId;

		/// <summary>
		/// Whether the camera is on channel B of its network.
		/// </summary>
		public bool bChanelB;

		/// <summary>
		/// Whether the camera reads licence plates.
		/// </summary>
		public bool bLPREnabled;

		/// <summary>
		/// Whether the camera is recording now, as its server last reported.
		/// </summary>
		public bool bRecordStatus;

		/// <summary>
		/// The delay before a plate reader opens the gate, in seconds with tenths.
		/// </summary>
		public double dOpenGateDelay;

		/// <summary>
		/// The camera's name on its ViTrax server.
		/// </summary>
		public string tCameraIdent = string.Empty;

		/// <summary>
		/// Whether a snapshot is taken when the camera sees motion.
		/// </summary>
		public bool bMotionSnapshot;

		/// <summary>
		/// The camera's events' source (iEventSource): the channel of its network.
		/// </summary>
		public byte GetEventSource()
		{
			return (byte)(bChanelB ? eEventLocation.ViTraxChannelB : eEventLocation.ViTraxChannelA);
		}
	}
}
