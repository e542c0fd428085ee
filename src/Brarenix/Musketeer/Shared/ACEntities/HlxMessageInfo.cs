using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The texts an HLX panel sends with its event messages.
	/// </summary>
	[Serializable]
	public class HlxMessageInfo : BaseEntityInfo
	{
		/// <summary>
		/// The number of texts.
		/// </summary>
		public const int MESSAGES = 8;

		/// <summary>
		/// The texts in the panel's order, 16 characters each; the panel keeps the low byte of each character.
		/// </summary>
		public string[] tMessages = { string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty };
	}
}
