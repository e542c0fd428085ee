using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The enrolment of an HLX panel, in the sections the panel uploads and downloads one at a time. The server does
	/// not read the sections: each one is kept as the panel sends it and sent back unchanged.
	/// </summary>
	[Serializable]
	public class HlxEnrollmentInfo : BaseEntityInfo
	{
		public byte[] History = new byte[0];

		public byte[] Building = new byte[0];

		public byte[] Devices = new byte[0];

		/// <summary>
		/// Only HLX40 panels have expanders.
		/// </summary>
		public byte[] Expanders = new byte[0];
	}
}
