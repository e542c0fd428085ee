using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// One attachment of an e-mail notification: its name, its bytes and what they are.
	/// </summary>
	[Serializable]
	public class EmailMessageAttachementInfo
	{
		public string Name { get; set; }

		public byte[] Data { get; set; }

		public EmailMessageAttachementType AttachementType { get; set; }
	}
}
