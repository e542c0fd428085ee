using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A link that has an HLX panel act when a user passes a reader.
	/// </summary>
	[Serializable]
	public class HLXReaderRemoteActivationInfo : BaseEntityInfo
	{
		public int HLXId;

		public int ReaderId;
	}
}
