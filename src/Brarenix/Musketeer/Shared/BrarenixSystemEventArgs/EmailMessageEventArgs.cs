using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.BrarenixSystemEventArgs
{
	/// <summary>
	/// An e-mail notification: recipients (separated by commas or semicolons), subject, body,
	/// categories (comma separated) and attachments.
	/// </summary>
	[Serializable]
	public class EmailMessageEventArgs : EventArgs
	{
		public string Recipients { get; set; }

		public string Subject { get; set; }

		public string Body { get; set; }

		public string Categories { get; set; }

		public EmailMessageAttachementInfo[] Attachments { get; set; }
	}
}
